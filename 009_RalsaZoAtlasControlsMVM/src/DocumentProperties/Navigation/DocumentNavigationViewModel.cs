/*
 * Builds a page-grouped list of the document's controls for a navigation pane. Update reloads
 * every control from the IControlNavigation source, attaches each control's query and a
 * description, and groups the controls into PageItemViewModel entries filtered by the two show
 * toggles. It then expands and selects the entry for the control selected in the document.
 * Navigate, rename, delete-control and delete-query go through the controller, then call Update so
 * the list shows the result. The two private flags keep Update from running while it is already
 * running or while selection is in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.Navigation
{
    public class DocumentNavigationViewModel : ViewModelBase, IUpdateListener, IHelpSource
    {
        /// <summary>
        /// Updated by OnSelectedControl, which clears IsSelected on the previous entry before
        /// replacing it.
        /// </summary>
        private ControlEntryViewModel _selectedControl;
        /// <summary>
        /// True for the length of an Update; any Update called in that time returns at once without
        /// work.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// While true, Update skips the reload, regroup and reselect entirely.
        /// </summary>
        private bool _isSelectingControl;
        private readonly ObservableCollection<PageItemViewModel> _pages = new ObservableCollection<PageItemViewModel>();
        /// <summary>
        /// Full unfiltered list; Pages is built from it, so changing a show toggle can regroup
        /// without asking the navigation source again.
        /// </summary>
        private List<ControlEntryViewModel> AllControls { get; set; } = new List<ControlEntryViewModel>();
        /// <summary>
        /// By default a delete asks for confirmation and both query-backed and plain controls are
        /// shown.
        /// </summary>
        private bool _IsConfirmBeforeDelete = true;
        private bool _IsShowAtlasObjects = true;
        private bool _IsShowNonAtlasObjects = true;
        /// <summary>
        /// The three display toggles below only store and notify; no filtering in this class reads
        /// them.
        /// </summary>
        private bool _IsShowQueryType;
        private bool _IsShowConnection;
        private bool _isShowTableName;

        public DocumentNavigationViewModel(IAtlasController atlas, IControlNavigation navigation)
        {
            Atlas = atlas;
            Navigation = navigation;
            Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Properties.Usages);
        }

        public IAtlasController Atlas { get; set; }
        public ObservableCollection<PageItemViewModel> Pages { get { return _pages; } }
        public IControlNavigation Navigation { get; private set; }

        /// <summary>
        /// A new command is built on every get, and it runs a full Update.
        /// </summary>
        public RelayCommand RefreshCommand
        {
            get
            {
                return new RelayCommand(Update);
            }
        }


        public ControlEntryViewModel SelectedControl
        {
            get { return _selectedControl; }
            set
            {
                Set(() => SelectedControl, ref _selectedControl, value);
            }
        }



        /// <summary>
        /// Order matters: ReloadControls must fill AllControls and set IsAtlasObject before
        /// RebuildPages filters on it, and the pages must exist before MarkSelectedControl searches
        /// them.
        /// </summary>
        public void Update()
        {
            if (_isUpdating)
            {
                return;
            }

            _isUpdating = true;

            try
            {
                if (!_isSelectingControl)
                {
                    ReloadControls();

                    RebuildPages();

                    MarkSelectedControl();
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }


        private void ReloadControls()
        {
            AllControls.Clear();

            // ToList fixes the instances, so the same view models that go into AllControls receive
            // the query data set below.
            var loadedControls = Navigation.GetDocumentControls().Select(control => new ControlEntryViewModel(control, this)).ToList();


            AllControls.AddRange(loadedControls);

            // With no query manager, as in the design-time sample with a null controller, every
            // control stays non-query-backed and gets no Description.
            if (Atlas?.AtlasAddIn?.DocumentQueryManager != null)
            {
                foreach (ControlEntryViewModel entryViewModel in loadedControls)
                {
                    // The query is looked up by control Id; a null result means the control has no
                    // query and IsAtlasObject stays false.
                    var query = Atlas.AtlasAddIn.DocumentQueryManager.GetQuery(entryViewModel.Control.Id);
                    StringBuilder descriptionBuilder = new StringBuilder();
                    // First description line is the Id and page, for example "AccountNum (Page
                    // 1)".
                    descriptionBuilder.AppendLine(entryViewModel.Control.Id + " (" + entryViewModel.Control.DocumentPage + ")");
                    entryViewModel.Query = query;
                    if (query != null)
                    {
                        entryViewModel.IsAtlasObject = true;
                        // Only a query with a UnionQuery supplies connection and table, taken from
                        // the first server query of the primary master query. QueryType is set
                        // empty, so the second line reads like "Orders - Main ()".
                        if (query.UnionQuery != null)
                        {
                            var masterQuery = query.UnionQuery.PrimaryMasterQuery.ServerQueries[0];
                            entryViewModel.QueryType = String.Empty;
                            entryViewModel.ConnectionName = masterQuery.DataConnection.Name;
                            entryViewModel.TableName = masterQuery.PrimaryDataSource.Name;
                            descriptionBuilder.AppendLine(entryViewModel.TableName + " - " + entryViewModel.ConnectionName + " (" + entryViewModel.QueryType + ")");
                        }
                    }
                    entryViewModel.Description = descriptionBuilder.ToString();
                }
            }
        }

        /// <summary>
        /// Finds the entry whose control IsEqual to the document's selection, then expands its page
        /// and marks it selected. Nothing changes when nothing is selected or when the selected
        /// control is hidden by a filter.
        /// </summary>
        private void MarkSelectedControl()
        {
            var selectedControl = Navigation.GetSelectedControl();
            if (selectedControl != null)
            {
                var selectedPair = Pages.SelectMany(page => page.Controls.Select(control => new { page, control })).FirstOrDefault(pair => pair.control.Control.IsEqual(selectedControl));

                if (selectedPair != null)
                {
                    selectedPair.page.IsExpanded = true;

                    selectedPair.control.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Query-backed controls show when IsShowAtlasObjects is on and the others when
        /// IsShowNonAtlasObjects is on; with both off, Pages ends empty. Groups follow the order in
        /// which each page first appears in AllControls. A page whose title equals an existing one
        /// (case-sensitive) is reused, so state such as IsExpanded survives the rebuild, and its
        /// Controls are replaced with the filtered group.
        /// </summary>
        private void RebuildPages()
        {
            var allControls = AllControls;

            // The snapshot is taken before Clear because the page query below is lazy and only
            // runs inside the foreach, after Pages is already empty.
            var previousPages = Pages.ToList();

            Pages.Clear();

            var pages = allControls
                .Where(control => IsShowAtlasObjects && control.IsAtlasObject || IsShowNonAtlasObjects && !control.IsAtlasObject)
                .GroupBy(control => control.Control.DocumentPage)
                .Select(groupByPageTitle =>
                {
                    var pageTitle = groupByPageTitle.Key;
                    var page = previousPages.FirstOrDefault(item => item.Title.Equals(pageTitle)) ?? new PageItemViewModel()
                    {
                        Title = groupByPageTitle.Key
                    };
                    previousPages.Remove(page);
                    page.Controls = groupByPageTitle.ToList();
                    return page;
                });

            foreach (var page in pages)
            {
                Pages.Add(page);
            }
        }


        /// <summary>
        /// Selection goes through Atlas.Core cast to IControlNavigation, not through Navigation; if
        /// the cast fails, the InvalidCastException is caught and shown. Update then marks the
        /// newly selected entry.
        /// </summary>
        public void NavigateTo(ControlEntryViewModel control)
        {
            try
            {
                ((IControlNavigation)Atlas.Core).SelectControl(control.Control);
                Update();
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage("Failed to navigate to control", exception);
            }
        }

        /// <summary>
        /// Renames by Id through the controller, then reloads so the new title appears.
        /// </summary>
        public void RenameControl(ControlEntry control, string newTitle)
        {
            try
            {
                Atlas.RenameControl(control.Id, newTitle);
                Update();
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage("Failed to rename control", exception);
            }
        }

        /// <summary>
        /// Only a No answer cancels; with confirmation turned off the control is deleted straight
        /// away.
        /// </summary>
        public void DeleteControl(ControlEntry control)
        {
            try
            {
                bool doNotContinue = false;
                if (IsConfirmBeforeDelete)
                {
                    doNotContinue = Atlas.View.ShowMessage("Are you sure you want to delete '" + control.Id + "'?", "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                }

                if (!doNotContinue)
                {
                    Atlas.DeleteControl(control.Id);
                    Update();
                }
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage("Failed to delete control", exception);
            }
        }




        /// <summary>
        /// Design-time instance: with a null controller there is no query data, so the sample
        /// entries are set by hand. Pages[1] is "Page 2" because groups keep first-appearance
        /// order, and Controls[1] there is "TransDate", which is shown as query-backed and
        /// selected.
        /// </summary>
        public static DocumentNavigationViewModel Sample
        {
            get
            {
                try
                {
                    var controlNavigation = new SampleControlNavigation
                    {
                        GetDocumentControlsCallback = () => new List<ControlEntry>()
                        {
                            new ControlEntry("Page 1", "AccountNum"),
                            new ControlEntry("Page 1", "CurrencyCode"),
                            new ControlEntry("Page 1", "AmountMST"),

                            new ControlEntry("Page 2", "Coy"),
                            new ControlEntry("Page 2", "TransDate"),

                        },

                        GetSelectedContentCallback = () => new ControlEntry("Page 1", "CurrencyCode")
                    };

                    var vm = new DocumentNavigationViewModel(null, controlNavigation);
                    vm.Update();
                    vm.Pages[1].Controls[1].IsAtlasObject = true;
                    vm.Pages[1].Controls[1].QueryType = "Report";
                    vm.Pages[1].Controls[1].TableName = "CustTrans";
                    vm.Pages[1].Controls[1].ConnectionName = "AX2012";
                    vm.Pages[1].Controls[1].IsSelected = true;
                    return vm;
                }
                catch (Exception exception)
                {
                    throw new Exception("Sample failed: " + exception);
                }
            }

        }


        public bool IsConfirmBeforeDelete
        {
            get
            {
                return _IsConfirmBeforeDelete;
            }
            set
            {
                Set(() => IsConfirmBeforeDelete, ref _IsConfirmBeforeDelete, value);
            }
        }


        public bool IsShowAtlasObjects
        {
            get
            {
                return _IsShowAtlasObjects;
            }
            set
            {

                // A changed filter regroups from the cached AllControls without reloading, then
                // marks the selection again because the entries may be in different pages.
                if (Set(() => IsShowAtlasObjects, ref _IsShowAtlasObjects, value))
                {
                    RebuildPages();
                    MarkSelectedControl();
                }

            }
        }

        public bool IsShowNonAtlasObjects
        {
            get
            {
                return _IsShowNonAtlasObjects;
            }
            set
            {

                if (Set(() => IsShowNonAtlasObjects, ref _IsShowNonAtlasObjects, value))
                {
                    RebuildPages();
                    MarkSelectedControl();
                }
            }
        }


        public bool IsShowQueryType
        {
            get
            {
                return _IsShowQueryType;
            }
            set
            {
                Set(() => IsShowQueryType, ref _IsShowQueryType, value);
            }
        }

        public bool IsShowConnection
        {
            get
            {
                return _IsShowConnection;
            }
            set
            {
                Set(() => IsShowConnection, ref _IsShowConnection, value);
            }
        }

        public bool IsShowTableName
        {
            get
            {
                return _isShowTableName;
            }
            set
            {
                Set(() => IsShowTableName, ref _isShowTableName, value);
            }
        }

        /// <summary>
        /// Called when an entry is selected; the previous entry is deselected first, so only one
        /// entry is selected through this path.
        /// </summary>
        public void OnSelectedControl(ControlEntryViewModel control)
        {
            if (SelectedControl != null && SelectedControl != control)
            {
                SelectedControl.IsSelected = false;
            }
            SelectedControl = control;
        }

        public HelpViewModel Help
        {
            get;
            set;
        }

        /// <summary>
        /// With confirmation off the delete goes ahead. The query is deleted by control Id only for
        /// query-backed entries, and the following Update finds no query, so the entry then shows
        /// as a plain control.
        /// </summary>
        public void DeleteQuery(ControlEntryViewModel control)
        {
            try
            {
                bool doContinue = true;
                if (IsConfirmBeforeDelete)
                {
                    doContinue = Atlas.View.ShowMessage("The underlying Atlas queryVm will be deleted.\r\nThis operation cannot be undone.\r\nProceed?", "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
                }
                if (doContinue)
                {
                    if (control != null && control.IsAtlasObject)
                    {
                        Atlas.AtlasAddIn.DocumentQueryManager.DeleteQuery(control.Control.Id);
                        Atlas.View.ShowInfoMessage("Query '" + control.Control.Id + "' deleted");
                        Update();
                    }
                    else
                    {
                        Atlas.View.ShowInfoMessage("'" + control.Control.Id + "' does not have a query.");
                    }
                }
            }
            catch (Exception exception)
            {
                Atlas.ShowErrorMessage("Failed to delete query", exception);
            }
        }

        /// <summary>
        /// Same condition DeleteQuery checks before deleting, exposed for the view's can-execute.
        /// </summary>
        public bool CanDeleteQuery(ControlEntryViewModel control)
        {
            return control != null && control.IsAtlasObject;
        }
    }

    /// <summary>
    /// Design-time IControlNavigation whose methods forward to settable delegates; the string
    /// overload of SelectControl does nothing.
    /// </summary>
    class SampleControlNavigation : IControlNavigation
    {
        public List<ControlEntry> GetDocumentControls()
        {
            return GetDocumentControlsCallback();
        }

        public void SelectControl(ControlEntry control)
        {
            SelectControlCallback(control);
        }
        public void SelectControl(string controlName)
        {
        }

        public ControlEntry GetSelectedControl()
        {
            return GetSelectedContentCallback();
        }

        #region Control providers
        public Func<List<ControlEntry>> GetDocumentControlsCallback { get; set; }
        public Action<ControlEntry> SelectControlCallback { get; set; }
        public Func<ControlEntry> GetSelectedContentCallback { get; set; }
        #endregion
    }

    public abstract class ItemBaseViewModel : ViewModelBase
    {
    }
}
