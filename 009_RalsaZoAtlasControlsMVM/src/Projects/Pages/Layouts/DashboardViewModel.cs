/*
 * Keeps a page's dashboard layout as an observable list of panes, each holding one content view
 * model, plus a layout string supplied by the view. Load turns a stored Dashboard into pane view
 * models and BuildModel turns them back, carrying pane ids, titles, content and the layout string.
 * Changes to Panes are watched, so every added pane is linked to this view model as its logical
 * parent and every removed pane is unlinked and has its queries cleaned up. An attached
 * IDashboardView is told when the model has loaded and when panes are added or closed through the
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Layouts
{
    public class DashboardViewModel : LayoutViewModelBase, IDashboardViewModel
    {
        /// <summary>
        /// Layout text is read and written only through Layout and the IDashboardViewModel methods,
        /// and it is saved unchanged as DashboardLayout.
        /// </summary>
        private string _layout;
        private RelayCommand _addPaneCommand;
        private IDashboardView _view;
        public DashboardViewModel(PageViewModel page)
        {
            // Links itself under the page and then subscribes, so panes added later, including
            // those added during Load, are linked to this view model.
            NodeHelper.LinkLogicalParent(this, page);
            Panes.CollectionChanged += PanesOnCollectionChanged;
        }

        public override void Load(LayoutBase layout)
        {
            // Anything other than a Dashboard leaves the panes and layout untouched, but the first
            // pane is still selected and the view is still notified.
            var dashboard = layout as Dashboard;
            if (dashboard != null)
            {
                if (dashboard.DashboardPanes != null)
                {
                    // Panes are appended in stored order after any panes already present, and each
                    // Add runs PanesOnCollectionChanged, which links the pane.
                    foreach (var dashboardPane in dashboard.DashboardPanes)
                    {
                        var contentViewModel = ContentModelToViewModel(dashboardPane.Content);
                        Panes.Add(new DashboardPaneViewModel
                        {
                            PaneId = dashboardPane.PaneId, 
                            DisplayedContent = contentViewModel, 
                            Title = dashboardPane.Title 
                        });
                    }
                }
                Layout = dashboard.DashboardLayout;
            }

            // SelectedItem becomes null when there are no panes.
            SelectedItem = Panes.FirstOrDefault();
            View?.OnModelLoaded();
        }

        private void PanesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // Only Add and Remove are handled. Any other action, such as Reset, Replace or Move,
            // throws ArgumentOutOfRangeException, so Panes must be changed only through Add and
            // Remove calls.
            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var panes in eventArgs.NewItems.OfType<DashboardPaneViewModel>())
                    {
                        NodeHelper.LinkLogicalParent(panes, this);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The removed panes are collected once, so the same set is unlinked and then
                    // passed to CleanupQueries.
                    var oldItems = eventArgs.OldItems.OfType<DashboardPaneViewModel>().ToArray();
                    foreach (var dashboardPaneViewModel in oldItems)
                    {
                        NodeHelper.UnlinkLogicalParent(dashboardPaneViewModel);
                    }
                    CleanupQueries(oldItems);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private string Layout
        {
            get => _layout;
            set => Set(() => Layout, ref _layout, value);
        }

        /// <summary>
        /// Created on first read and then cached. The rename and drop commands instead build a new
        /// instance on every read.
        /// </summary>
        public RelayCommand AddPaneCommand 
            => _addPaneCommand ?? (_addPaneCommand = new RelayCommand(ExecuteAddPaneCommand, CanExecuteAddPaneCommand));
        
        /// <summary>
        /// Only sets the pane's IsInRenameMode, and a null parameter disables the command.
        /// </summary>
        public RelayCommand<DashboardPaneViewModel> RenamePaneCommand => new RelayCommand<DashboardPaneViewModel>(
            pane => { pane.IsInRenameMode = true; },
            pane => pane != null);

        public RelayCommand DropCommand => new RelayCommand(
            () =>
            {
                // A fresh pane is handed to DropContainer and joins Panes only when DropContainer
                // returns true; otherwise it is discarded.
                var newPane = CreateNewPane();
                if (DropContainer(newPane))
                {
                    InsertPane(newPane);
                }
            });

        private void ExecuteAddPaneCommand()
        {
            var addNewPane = AddNewPane();
            // The view is told about the new pane after it is already in Panes and linked.
            View?.OnPanesAdded(new[] { addNewPane });
        }

        private DashboardPaneViewModel AddNewPane()
        {
            var newPane = CreateNewPane();
            InsertPane(newPane);
            return newPane;
        }

        private void InsertPane(DashboardPaneViewModel newPane)
        {
            Panes.Add(newPane);
        }

        private static DashboardPaneViewModel CreateNewPane()
        {
            // Each new pane gets a fresh GUID string as its PaneId.
            var newPane = new DashboardPaneViewModel {PaneId = Guid.NewGuid().ToString()};
            return newPane;
        }

        private bool CanExecuteAddPaneCommand() => true;

        /// <summary>
        /// Builds one DashboardPane per pane in current list order, with content converted by
        /// ContentViewModelToModel.
        /// </summary>
        private IList<DashboardPane> GetPaneModelList()
            => Panes.Select(dashboardPaneViewModel =>
            {
                var dashboardPane = new DashboardPane
                {
                    Content = ContentViewModelToModel(dashboardPaneViewModel),
                    PaneId = dashboardPaneViewModel.PaneId,
                    Title = dashboardPaneViewModel.Title
                };
                return dashboardPane;
            }).ToList();

        internal override void CleanupQueries() => CleanupQueries(Panes);

        public override IEnumerable<IContentContainer> GetContents()
        {
            return Panes;
        }

        public override IContentContainer CreateContainer()
        {
            // Reuses the first pane that has no displayed content, and creates and inserts a new
            // pane only when every pane has content. Example: for panes A (with content), B
            // (empty) and C (empty), B is returned.
            var dashboardPaneViewModel = Panes.FirstOrDefault(pane => pane.DisplayedContent == null);
            if (dashboardPaneViewModel == null)
            {
                dashboardPaneViewModel = AddNewPane();
            }

            return dashboardPaneViewModel;
        }

        public override LayoutBase BuildModel()
        {
            return BuildDashboard();
        }

        private Dashboard BuildDashboard() => new Dashboard
        {
            DashboardPanes = GetPaneModelList(),
            DashboardLayout = Layout
        };

        #region IDashboardViewModel

        void IDashboardViewModel.SetSelectedItem(DashboardPaneViewModel pane)
        {
            SelectedItem = pane;
        }

        IList<DashboardPaneViewModel> IDashboardViewModel.GetPanes() => Panes;

        string IDashboardViewModel.GetLayout() => Layout;

        public IDashboardView View
        {
            get => _view;
            // Every assignment, even of the same view, calls OnViewAttached on that view;
            // assigning null just clears it.
            set
            {
                _view = value;
                _view?.OnViewAttached();
            }
        }

        void IDashboardViewModel.ClosePane(DashboardPaneViewModel pane)
        {
            // Removing the pane unlinks it and cleans up its queries through the collection
            // handler before the view is told.
            Panes.Remove(pane);
            View?.OnPanesRemoved(new[] { pane });
        }

        void IDashboardViewModel.SetLayout(string layoutXml)
        {
            // Null and empty count as equal, and Layout is assigned only on a real change, so
            // identical text raises no change notification. A null argument is stored as an empty
            // string. Example: a stored null with an incoming empty string leaves _layout null.
            if (!(_layout ?? string.Empty).Equals(layoutXml ?? string.Empty))
            {
                Layout = layoutXml ?? string.Empty;
            }
        }

        #endregion

        private ObservableCollection<DashboardPaneViewModel> Panes { get; } = new ObservableCollection<DashboardPaneViewModel>();
    }
}
