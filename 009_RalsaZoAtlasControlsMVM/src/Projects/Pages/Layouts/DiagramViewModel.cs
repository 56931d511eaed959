/*
 * Keeps a page's diagram layout as a Telerik graph source whose nodes each hold one content view
 * model, together with zoom and pan position for the canvas. Load turns stored DiagramNodes into
 * node view models at their saved size and location, and BuildModel writes the nodes back as a
 * Canvas. A handler on the graph's items links each added node to this view model, and unlinks
 * removed nodes and cleans up their queries. New nodes start at a fixed point and are shifted
 * diagonally until no existing node sits at exactly the same location.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Layouts
{
    public class DiagramViewModel : LayoutViewModelBase
    {
        private Point _position;
        private double _zoom = 1;

        public DiagramViewModel(PageViewModel page)
        {
            NodeHelper.LinkLogicalParent(this, page);
            // The graph is created before the subscription, so the handler sees every node added
            // afterwards, including nodes added by Load.
            Graph = new ObservableGraphSourceBase<DiagramNodeViewModel, LinkViewModelBase<DiagramNodeViewModel>>();
            Graph.InternalItems.CollectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (var diagramNodeViewModel in args.NewItems.OfType<DiagramNodeViewModel>())
                        {
                            NodeHelper.LinkLogicalParent(diagramNodeViewModel, this);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        var oldItems = args.OldItems.OfType<DiagramNodeViewModel>().ToArray();
                        foreach (var diagramNodeViewModel in oldItems)
                        {
                            NodeHelper.UnlinkLogicalParent(diagramNodeViewModel);
                        }
                        CleanupQueries(oldItems);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                    // Replace, Move and Reset pass through without any linking or cleanup.
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                    case NotifyCollectionChangedAction.Reset:
                        break;
                }
            };
        }

        /// <summary>
        /// Instance field holding the point where every new node starts before any overlap
        /// shifting.
        /// </summary>
        private Point DEFAULT_START_POSITION = new Point(32, 32);

        public override void Load(LayoutBase layout)
        {
            var diagramCanvas = layout as Canvas;
            // Any other layout type, or a canvas without nodes, leaves the graph unchanged.
            if ((diagramCanvas != null) && (diagramCanvas.DiagramNodes != null))
            {
                foreach (var diagram in diagramCanvas.DiagramNodes)
                {
                    // A node saved without a position gets a default AtlasPoint, so loading does
                    // not stop on it.
                    var point = diagram.Position ?? new AtlasPoint();
                    var diagramNodeViewModel = new DiagramNodeViewModel(this)
                        {
                            Height = diagram.Height, Width = diagram.Width, Location = new Point(point.X, point.Y), DisplayedContent = ContentModelToViewModel(diagram.Content)
                        };
                    // Loaded nodes go straight into the graph and skip InsertNode, so their saved
                    // locations are kept even when two of them coincide.
                    Graph.AddNode(diagramNodeViewModel);
                }
            }
        }
        public ObservableGraphSourceBase<DiagramNodeViewModel, LinkViewModelBase<DiagramNodeViewModel>> Graph { get; private set; }

        /// <summary>
        /// Produces one DiagramNode per graph item in item order, copying size and location and
        /// converting content with ContentViewModelToModel.
        /// </summary>
        private System.Collections.Generic.IList<DiagramNode> GetDiagramNodes()
            => Graph.InternalItems.Select(
                item =>
                {
                    var diagramNode = new DiagramNode
                    {
                        Height = item.Height,
                        Width = item.Width,
                        Position = new AtlasPoint {X = item.Location.X, Y = item.Location.Y},
                        Content = ContentViewModelToModel(item)
                    };
                    return diagramNode;
                }).ToList();

        internal override void CleanupQueries() => CleanupQueries(Graph.InternalItems);

        public override System.Collections.Generic.IEnumerable<IContentContainer> GetContents()
        {
            return Graph.InternalItems;
        }

        public override IContentContainer CreateContainer()
        {
            // Every call adds a new node; empty containers are not looked for or reused.
            var node = CreateNode();
            InsertNode(node);
            return node;
        }

        private void InsertNode(DiagramNodeViewModel node)
        {
            // Locations are captured once, before shifting starts. The node is not yet in the
            // graph, so it is never compared with itself.
            var positions = Graph.InternalItems.Select(i => i.Location).ToList();
            bool overlapping;
            do
            {
                overlapping = false;
                var x = node.Location.X;
                var y = node.Location.Y;
                // Matching is exact on both coordinates, so a node even slightly off another does
                // not count as overlapping. Example: with nodes at (32,32) and (42,52), a node
                // starting at (32,32) moves to (42,52), then to (52,72), where the loop stops.
                if (positions.Any(p => p.X.Equals(x) && p.Y.Equals(y)))
                {
                    overlapping = true;
                    x += 10;
                    y += 20;
                }
                node.Location = new Point(x, y);
            } while (overlapping);
            Graph.AddNode(node);
        }

        private DiagramNodeViewModel CreateNode()
        {
            // Every node starts at DEFAULT_START_POSITION, and InsertNode then moves it off any
            // occupied location.
            return new DiagramNodeViewModel(this) {Width = -1, Height = -1, Location = DEFAULT_START_POSITION};
        }

        public override LayoutBase BuildModel()
        {
            return BuildDiagram();
        }

        /// <summary>
        /// Zoom starts at 1. Like Position, it raises change notification through Set only when the
        /// value actually changes.
        /// </summary>
        public double Zoom
        {
            get => _zoom;
            set => Set(() => Zoom, ref _zoom, value);
        }

        public Point Position
        {
            get => _position;
            set => Set(() => Position, ref _position, value);
        }

        /// <summary>
        /// The canvas carries only the nodes.
        /// </summary>
        public Canvas BuildDiagram()
            => new Canvas
            {
                DiagramNodes = GetDiagramNodes(),
            };

        public RelayCommand<Point> DropCommand => new RelayCommand<Point>(
            point =>
            {
                var newNode = CreateNode();
                // The node joins the graph only if DropContainer accepts it. After InsertNode
                // places it, its location is overwritten with the drop point.
                if (DropContainer(newNode))
                {
                    InsertNode(newNode);
                    newNode.Location = point;
                }
            });
        
        public RelayCommand<System.Collections.Generic.IList<DiagramNodeViewModel>> EndDragCommand => new RelayCommand<System.Collections.Generic.IList<DiagramNodeViewModel>>(
            items =>
            {
                foreach (var diagramNodeViewModel in items)
                {
                    var location = diagramNodeViewModel.Location;
                    var width = diagramNodeViewModel.Width;
                    var height = diagramNodeViewModel.Height;
                    diagramNodeViewModel.Location = location;
                    diagramNodeViewModel.Width = width;
                    diagramNodeViewModel.Height = height;
                }
            });

        public RelayCommand<System.Collections.Generic.IList<DiagramNodeViewModel>> BeginDragCommand => new RelayCommand<System.Collections.Generic.IList<DiagramNodeViewModel>>(
            items =>
            {
            });
    }
}
