/*
 * Presents one filter layout to the template editor UI by keeping a read-only list of filter nodes
 * that mirrors the layout's Filters collection. Nodes already shown are reused, and new ones come
 * from the factory the parent editor supplies. Weak event subscriptions to the layout, its filters
 * and the editor's move-target list keep the lists and bindings current until Cleanup detaches
 * them. Drag-drop and bulk moves are handed to the parent editor, and failures are shown through
 * the Atlas error dialog. Anchor picking writes the chosen cell back onto the layout, and the
 * anchor is displayed as either A1 or R1C1 text.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.AddIn;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.Model;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Excel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace RalsaZo.Atlas.Controls.MVM.FilterGeneration.ViewModel
{
    public class FilterLayoutEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the editor's move targets minus this instance. It is only filled by
        /// OnMoveToFilterLayoutsChanged, so it stays empty until the editor's collection first
        /// changes after construction.
        /// </summary>
        public ObservableCollection<FilterLayoutEditorViewModel> OtherMoveToFilterLayouts { get; } = new ObservableCollection<FilterLayoutEditorViewModel>();
        /// <summary>
        /// The mutable backing list, exposed to bindings only through the FilterNodes wrapper.
        /// </summary>
        private ObservableCollection<FilterNode> InnerFilterNodes { get; } = new ObservableCollection<FilterNode>();
        public FilterLayoutEditorViewModel(IAtlasController atlas, FilterGenerationTemplateEditorViewModel editor, NewFilterLayout layout, Func<NewFilter, FilterNode> getFilterNode)
        {
            // The wrapper must exist before SyncFilterNodes runs, because the sync looks up
            // existing nodes through FilterNodes.
            this.FilterNodes = new ReadOnlyObservableCollection<FilterNode>(this.InnerFilterNodes);

            this.Atlas = atlas;
            // Only editor and layout are checked; atlas and getFilterNode are stored as given.
            this.Editor = editor ?? throw new Exception("Reference to parent filter generation editor is null");
            this.Layout = layout ?? throw new Exception("layout is null");
            this.GetFilterNode = getFilterNode;

            // The weak event managers let this view model be collected even while the layout and
            // editor outlive it. The empty property name subscribes to every property change of
            // the layout.
            CollectionChangedEventManager.AddHandler(this.Layout.Filters, this.OnFilterCollectionChanged);
            PropertyChangedEventManager.AddHandler(this.Layout, this.OnLayoutNotifyPropertyChanged, "");
            CollectionChangedEventManager.AddHandler(this.Editor.MoveToFilterLayouts, this.OnMoveToFilterLayoutsChanged);

            this.SyncFilterNodes();
        }
        public override void Cleanup()
        {
            // Only the Filters removal is guarded against null; the other two removals run
            // unconditionally.
            if (this.Layout?.Filters != null)
            {
                CollectionChangedEventManager.RemoveHandler(this.Layout.Filters, this.OnFilterCollectionChanged);
            }
            PropertyChangedEventManager.RemoveHandler(this.Layout, this.OnLayoutNotifyPropertyChanged, "");
            CollectionChangedEventManager.RemoveHandler(this.Editor.MoveToFilterLayouts, this.OnMoveToFilterLayoutsChanged);
        }
        private void OnLayoutNotifyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passing null tells bindings that every property changed, so the anchor texts and
            // messages are re-read after any layout change, such as the four anchor values
            // PickAnchorCommand sets.
            RaisePropertyChanged(null);
        }
        private void OnMoveToFilterLayoutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The whole list is rebuilt whatever the change action was.
            this.OtherMoveToFilterLayouts.Clear();
            foreach (FilterLayoutEditorViewModel layout in this.Editor.MoveToFilterLayouts)
            {
                // The reference comparison keeps a layout from being offered as a move target for
                // itself.
                if (layout != this)
                {
                    this.OtherMoveToFilterLayouts.Add(layout);
                }
            }
        }
        public override string ToString()
        {
            return $"Filter Layout Editor: {this.Layout.Title} ({this.FilterNodes.Count} filters)";
        }

        public FilterGenerationTemplateEditorViewModel Editor { get; }
        private IAtlasController Atlas { get; }
        public NewFilterLayout Layout { get; }
        private Func<NewFilter, FilterNode> GetFilterNode { get; }

        public string DragKey
        {
            get { return this.Layout.Id; }
        }
        private void OnFilterCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.SyncFilterNodes();
        }
        private void SyncFilterNodes()
        {
            // Builds the new list in the layout's filter order, matching existing nodes by Info ==
            // filter. For example, if the filters are [A, B] and only A has a node, A's node is
            // reused and B's node comes from GetFilterNode, while nodes of removed filters are
            // dropped. The list is materialized before Clear because the lookup reads the same
            // collection being cleared.
            List<FilterNode> filterNodes = this.Layout.Filters.Select(filter =>
            {
                FilterNode filterNode = this.FilterNodes.FirstOrDefault(node => node.Info == filter);
                if (filterNode == null)
                {
                    /// Get node from parent call so it is properly initialized.
                    filterNode = this.GetFilterNode(filter);
                }
                return filterNode;
            }).ToList();

            this.InnerFilterNodes.Clear();
            this.InnerFilterNodes.AddRange(filterNodes);
        }
        public ReadOnlyObservableCollection<FilterNode> FilterNodes { get; }
        public RelayCommand<DragMoveParameter2> DropFilterCommand 
        {
            get
            {
                // A new command instance is returned on every get, and it has no CanExecute
                // condition.
                return new RelayCommand<DragMoveParameter2>((move) =>
                {
                    try
                    {
                        // This view model is passed as the drop target; exceptions are shown to
                        // the user and not rethrown.
                        this.Editor.DragDropFilter(this, move);
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Failed to move filter", new[] { ex });
                    }

                    return;
                });
            }
        }
        public RelayCommand PickAnchorCommand 
        { 
            get
            { 
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Gathers the Layout of every layout editor, including this one, keeping
                        // only those that implement IFilterLayout.
                        List<IFilterLayout> layouts = this.Editor.LayoutEditors.Select(editor => editor.Layout).OfType<IFilterLayout>().ToList();
                        IAddInFilterGeneratorInteractive filterGenerator = this.Atlas.AtlasAddIn.GetFilterGenerator();
                        // When the add-in returns no generator, the command does nothing and shows
                        // no message.
                        if (filterGenerator != null)
                        {
                            PickAnchorResult result = filterGenerator.PickAnchor("Pick anchor", this.Editor.GetQueryInfo(), this.Layout, layouts, false, false);

                            // On an unsuccessful pick the layout keeps its previous anchor values.
                            if (result.IsSuccess)
                            {
                                this.Layout.AbsoluteRow = result.AbsoluteRow;
                                this.Layout.AbsoluteColumn = result.AbsoluteColumn;
                                this.Layout.RelativeRow = result.RelativeRow;
                                this.Layout.RelativeColumn = result.RelativeColumn;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Failed to pick anchor for layout", new[] { ex });
                    }
                });
            }
        }
        public string NoFiltersMessageText
        {
            get { return "No filters for '" + this.Layout.Title + "'"; }
        }
        public RelayCommand<FilterLayoutEditorViewModel> MoveFiltersToLayoutCommand
        {
            get
            {
                return new RelayCommand<FilterLayoutEditorViewModel>((layout) =>
                {
                    try
                    {
                        // A snapshot is taken so the loop is unaffected if moving a filter changes
                        // this layout's Filters and triggers SyncFilterNodes partway through.
                        foreach (FilterNode filterNode in this.FilterNodes.ToList())
                        {
                            this.Editor.ChangeFilterLayout(filterNode, layout);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when trying to mark filters for auto-generation", new[] { ex });
                    }

                    return;
                });
            }
        }
        public string AnchorDisplayTitle
        {
            get
            {
                // Not ok to mix A1 and R1C1 like R1C[1]
                if (!this.Layout.IsAbsoluteRow || !this.Layout.IsAbsoluteColumn)
                {
                    string rowAnchor = string.Empty;
                    if (this.Layout.IsAbsoluteRow)
                    {
                       rowAnchor = $"R{this.Layout.AbsoluteRow}";
                    }
                    else if (this.Layout.RelativeRow != 0)
                    {
                        rowAnchor = $"R[{this.Layout.RelativeRow}]";
                    }

                    string columnAnchor = string.Empty;
                    if (this.Layout.IsAbsoluteColumn)
                    {
                        columnAnchor = $"C{this.Layout.AbsoluteColumn}";
                    }
                    else if (this.Layout.RelativeColumn != 0)
                    {
                        columnAnchor = $"C[{this.Layout.RelativeColumn}]";
                    }

                    return rowAnchor + columnAnchor;
                }
                else
                {
                    // A1 address
                    return ExcelAddress.GetA1Address(this.Layout.AbsoluteRow, this.Layout.AbsoluteColumn);
                }
            }
        }
        public string AnchorDisplayDescription
        {
            get
            {
                // AppendLine ends each of the two lines with a newline, including the last one.
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("Start at: " + this.AnchorDisplayTitle);
                string direction;
                switch (this.Layout.LayoutDirection)
                {
                    case LayoutDirection.Left:
                        direction = "Right to left";
                        break;
                    case LayoutDirection.Up:
                        direction = "Upwards";
                        break;
                    case LayoutDirection.Right:
                        direction = "Left to right";
                        break;
                    case LayoutDirection.Down:
                        direction = "Downwards";
                        break;
                    default:
                        // Any value outside the four known directions makes this getter throw, so
                        // a binding reading it gets an exception rather than text.
                        throw new ArgumentOutOfRangeException($"{nameof(LayoutDirection)}: {this.Layout.LayoutDirection}");
                }
                sb.AppendLine("Direction: " + direction);

                return sb.ToString();
            }
        }
    }
}
