/*
 * Builds and maintains the snippet library shown to the user. LoadSnippets reads every workspace's
 * snippet files and wraps each one in a node. It keeps only the supported types and groups the
 * nodes into folders per workspace, restoring the workspace and folder that were active before.
 * Selection, preview and load commands then work on the nodes of the current view: either the
 * active folder, or in search mode the groups that Search rebuilds from the loaded workspaces. The
 * controller passed in is shared state: changing ActiveWorkspace writes its CurrentWorkspace, and
 * drag, error and dialog calls go through it. Snippet operations that change files call back here,
 * which switches to the normal view and reloads, so search mode never sits over a reloaded
 * library.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using System.IO;
using RalsaZo.Atlas.Client.Shared;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    /// <summary>
    /// Acts as its own folder-group, search-box, drag-drop, help and node-event callback, so the
    /// groups and nodes it creates report back to this instance.
    /// </summary>
    public class SnippetsLibrarySelectorViewModel : ViewModelBase, ISnippetFolderGroupCallback, IFocusSearchBoxCallback, IDragDropCallback, IHelpSource, ISnippetNode2Events
    {
        /// <summary>
        /// Created once and afterwards only cleared and refilled by Search, so a view bound to
        /// SearchResult keeps the same collection instance.
        /// </summary>
        private readonly ObservableCollection<SearchWorkspaceGroup> _searchResult = new ObservableCollection<SearchWorkspaceGroup>();
        /// <summary>
        /// The controller may be null, as in the design-time samples; then Help stays unset while
        /// every other member is still created. Snippet management starts enabled.
        /// </summary>
        public SnippetsLibrarySelectorViewModel(IAtlasController atlas, Predicate<SnippetNode> showSnippet,
            ISnippetsLibraryManagerCallback callback, Action<AtlasSnippet> loadSnippetAction)
        {
            Atlas = atlas;
            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.New.Snippets);
            }

            IsSnippetsManagementEnabled = true;

            Callback = callback;
            LoadSnippetAction = loadSnippetAction;
            Popup = new PopupViewModel();
            ShowSnippet = showSnippet;
            SnippetsManager = new SnippetsManagerViewModel(Atlas);
            // Preview steps through snippets with this view model's own next and previous
            // commands, so its buttons follow the list of the current view.
            Preview = new SnippetPreviewViewModel(Atlas)
            {
                NextCommand = PreviewNextSnippetCommand,
                PreviousCommand = PreviewPreviousSnippetCommand
            };
        }

        public ISnippetsLibraryManagerCallback Callback { get; set; }
        public Action<AtlasSnippet> LoadSnippetAction { get; set; }
        /// <summary>
        /// Replaced as a whole by LoadSnippets; setting it raises no change notification.
        /// </summary>
        public List<WorkspaceNode> Workspaces { get; set; }
        public SnippetsManagerViewModel SnippetsManager { get; set; }
        public PopupViewModel Popup { get; set; }

        /// <summary>
        /// Every WorkspaceNode is rebuilt from the controller, so the old node objects leave the
        /// list. The active workspace and folder are therefore captured first and matched again
        /// afterwards by workspace equality and folder label.
        /// </summary>
        public void LoadSnippets()
        {
            var lastWorkspace = ActiveWorkspace;

            SnippetFolderGroup lastActiveFolder = null;
            if (lastWorkspace != null)
            {
                lastActiveFolder = lastWorkspace.ActiveFolder;
            }

            // With no controller nothing is loaded and Workspaces keeps its current value.
            if (Atlas != null)
            {
                Workspaces = Atlas.Workspaces.Select(ws => new WorkspaceNode(ws)).ToList();
                foreach (var worspace in Workspaces)
                {
                    var folder = worspace.Workspace;
                    foreach (var snippetFileInfo in folder.GetSnippets())
                    {
                        // Files that fail to load come back as null and are skipped.
                        SnippetNode2 snippetNode = CreateSnippetNode(snippetFileInfo, folder);
                        if (snippetNode != null)
                        {
                            // filter only requested type
                            if ((SupportedSnippetTypes.Count == 0) ||
                                (SupportedSnippetTypes.Contains(snippetNode.SnippetNode.SnippetType)))
                            {
                                // An empty SupportedSnippetTypes accepts every type. Nodes
                                // rejected by the ShowSnippet predicate are still added here, only
                                // marked invisible.
                                snippetNode.SnippetNode.PreviewCallback = PreviewSnippet;

                                // Folders are grouped by exact, case-sensitive directory name, in
                                // the order files are returned. For example, in workspace Finance,
                                // snippets in directories Finance and Monthly yield two groups,
                                // and the Finance group is marked top level because its label
                                // equals the workspace title.
                                var group = worspace.Groups.FirstOrDefault(groupNode =>
                                    groupNode.Label.Equals(snippetNode.SnippetNode.DirectoryName));
                                if (@group == null)
                                {
                                    @group = new SnippetFolderGroup(snippetNode.SnippetNode.DirectoryName, this);

                                    if (@group.Label.Equals(folder.Title))
                                    {
                                        @group.IsTopLevel = true;
                                    }

                                    worspace.Groups.Add(@group);
                                }
                                @group.Snippets.Add(snippetNode);
                            }
                        }
                    }                    
                }

                // Restores by workspace identity, then by folder label. If the remembered folder
                // no longer exists, the first group is used, which is null when the workspace has
                // no snippets.
                if (lastWorkspace != null)
                {
                    ActiveWorkspace = Workspaces.FirstOrDefault(item => item.IsEqual(lastWorkspace.Workspace));

                    if (ActiveWorkspace != null && lastActiveFolder != null)
                    {
                        var activeFolder = ActiveWorkspace.Groups.FirstOrDefault(dir =>
                                      dir.Label.Equals(lastActiveFolder.Label)) ??
                                  ActiveWorkspace.Groups.FirstOrDefault();
                        ActiveWorkspace.ActiveFolder = activeFolder;
                    }
                }
                else if (Atlas.CurrentWorkspace != null)
                {
                    // Without a previous selection the controller's current workspace is
                    // preferred.
                    ActiveWorkspace = Workspaces.FirstOrDefault(item => item.IsEqual(Atlas.CurrentWorkspace));
                }

                if (ActiveWorkspace == null)
                {
                    // Falls back to the first workspace, or null when there are none. Each
                    // assignment that changes ActiveWorkspace also writes it back to the
                    // controller.
                    ActiveWorkspace = Workspaces.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Set as each node's preview callback. It marks the node selected, loads it into the
        /// shared preview and shows that preview in the popup.
        /// </summary>
        private void PreviewSnippet(SnippetNode snippet)
        {
            snippet.IsSelected = true;

            var preview = Preview;
            preview.LoadSnippet(snippet);
            Popup.Content = preview;
            Popup.IsOpen = true;
        }

        /// <summary>
        /// Returns the snippets the user is stepping through: the active folder in normal view. In
        /// search view, tab 0 gives the active workspace's results and any other tab index gives
        /// the results of all other workspaces, flattened in group order. The list is a copy, so
        /// later changes to the groups do not affect it.
        /// </summary>
        private List<SnippetNode2> GetActiveViewSnippetNodes()
        {
            List<SnippetNode2> listOfSnippets = new List<SnippetNode2>();

            switch (ViewState)
            {
                case CommonViewState.Normal:
                    // Assumes an active workspace and folder; the commands' can-execute checks
                    // require both before this runs.
                    listOfSnippets = ActiveWorkspace.ActiveFolder.Snippets.ToList();
                    break;
                case CommonViewState.Search:
                    if (ActiveSearchTabIndex == 0)
                    {
                        if (ActiveWorkspaceSearchResult != null)
                        {
                            listOfSnippets = ActiveWorkspaceSearchResult.Groups.SelectMany(grouped => grouped.Snippets).ToList();
                        }
                    }
                    else
                    {
                        listOfSnippets = SearchResult.SelectMany(grouped => grouped.Groups).SelectMany(grouped => grouped.Snippets).ToList();
                    }
                    break;
                default:
                    // Other view states throw; the preview commands catch this and report it
                    // through the controller.
                    throw new ArgumentOutOfRangeException("Unsupported view state " + ViewState.ToString());
            }

            return listOfSnippets;
        }

        /// <summary>
        /// Each read builds a new command, so the instance given to Preview in the constructor is
        /// the one its button keeps.
        /// </summary>
        public RelayCommand PreviewNextSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            var listOfSnippets = GetActiveViewSnippetNodes();
                            if (SelectedSnippet != null)
                            {
                                // Stops at the end without wrapping. With three snippets and the
                                // third selected, indexOf is 2, which is not less than Count-1 =
                                // 2, so nothing changes. A selection not in the current list gives
                                // -1 and is also ignored.
                                var indexOf = listOfSnippets.IndexOf(SelectedSnippet);
                                if (indexOf >= 0 && indexOf < listOfSnippets.Count-1)
                                {
                                    SelectedSnippet = listOfSnippets[indexOf + 1];
                                    Preview.LoadSnippet(SelectedSnippet.SnippetNode);
                                }
                            }
                            else
                            {
                                // With nothing selected the first snippet of the view is shown.
                                // For an empty view SelectedSnippet stays null and nothing loads.
                                SelectedSnippet = listOfSnippets.FirstOrDefault();
                                if (SelectedSnippet != null)
                                {
                                    Preview.LoadSnippet(SelectedSnippet.SnippetNode);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to preview next snippet.", ex);
                        }
                    },
                    () => ActiveWorkspace != null && ActiveWorkspace.ActiveFolder != null 
                );    
            }
        }

        public RelayCommand PreviewPreviousSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            var listOfSnippets = GetActiveViewSnippetNodes();
                            if (SelectedSnippet != null)
                            {
                                var indexOf = listOfSnippets.IndexOf(SelectedSnippet);
                                // Stops at the first item: index 0, and a selection missing from
                                // the list (-1), both leave the selection unchanged.
                                if (indexOf > 0)
                                {
                                    SelectedSnippet = listOfSnippets[indexOf - 1];
                                    Preview.LoadSnippet(SelectedSnippet.SnippetNode);
                                }
                            }
                            else
                            {
                                // With nothing selected this also starts at the first snippet, not
                                // the last.
                                SelectedSnippet = listOfSnippets.FirstOrDefault();
                                if (SelectedSnippet != null)
                                {
                                    Preview.LoadSnippet(SelectedSnippet.SnippetNode);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to preview previous snippet.", ex);
                        }
                    },
                    () => ActiveWorkspace != null && ActiveWorkspace.ActiveFolder != null
                    );
            }
        }

        private SnippetNode2 _selectedSnippet;
        /// <summary>
        /// Keeps exactly one node flagged: the old node is cleared before Set and the new one
        /// flagged after. Assigning the same node therefore clears it and sets it again, and
        /// assigning null only clears.
        /// </summary>
        public SnippetNode2 SelectedSnippet
        {
            get { return _selectedSnippet; }
            set
            {
                if (_selectedSnippet != null)
                {
                    _selectedSnippet.SnippetNode.SetIsSelected(false);
                }

                Set(() => SelectedSnippet, ref _selectedSnippet, value);

                if (_selectedSnippet != null)
                {
                    _selectedSnippet.SnippetNode.SetIsSelected(true);
                }
            }
        }
        public SnippetPreviewViewModel Preview { get; private set; }

        private WorkspaceNode _activeWorkspace;
        /// <summary>
        /// Writes a changed, non-null value back to the controller's CurrentWorkspace; assigning
        /// null or the same node leaves the controller untouched.
        /// </summary>
        public WorkspaceNode ActiveWorkspace
        {
            get { return _activeWorkspace; }
            set
            {
                if (Set(() => ActiveWorkspace, ref _activeWorkspace, value) && Atlas !=null && (value != null))
                {
                    Atlas.CurrentWorkspace = value.Workspace;
                }
            }
        }

        /// <summary>
        /// Design-time data with no controller: three sample workspaces in search view with filter
        /// text set. Setting FilterText does not run Search, so the search collections stay empty.
        /// </summary>
        public static SnippetsLibrarySelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    SnippetsLibrarySelectorViewModel vm = CreateSample();
                    vm.ViewState = CommonViewState.Search;
                    vm.FilterText = "report";
                    return vm;
                }
                catch (Exception ex)
                {                    
                    // Rethrows as a plain Exception whose message is the full text of the
                    // original, stack trace included.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static SnippetsLibrarySelectorViewModel SampleNormal
        {
            get
            {
                return CreateSample();
            }
        }

        /// <summary>
        /// Builds sample workspaces rooted at the process's current directory and groups the sample
        /// nodes by directory name into folder groups. The wrapping nodes get no controller, dialog
        /// panes or event target.
        /// </summary>
        private static SnippetsLibrarySelectorViewModel CreateSample()
        {
            try
            {
                var vm = new SnippetsLibrarySelectorViewModel(null, snippet => true, null, null);
                Func<string, WorkspaceNode> generator = workspaceTitle =>
                {
                    var groupForSampleWorkspaceNode = new WorkspaceNode(
                        new Workspace(new DirectoryInfo(Directory.GetCurrentDirectory()))
                        {
                            Title = workspaceTitle
                        });
                    var groups = SnippetNode.CreateSamples(workspaceTitle)
                        .GroupBy(s => s.DirectoryName)
                        .Select(grouping =>
                        {
                            var group = new SnippetFolderGroup(grouping.Key, vm) { Label = grouping.Key };
                            group.Snippets.AddRange(grouping.Select(node => new SnippetNode2(null, node, null, null)));
                            return group;
                        });
                    groupForSampleWorkspaceNode.Groups.AddRange(groups); 
                    return groupForSampleWorkspaceNode;
                };
                vm.Workspaces = new List<WorkspaceNode>()
                {
                    generator("Workspace 1"),
                    generator("Workspace 2"),
                    generator("Workspace 3"),
                };
                // First cannot throw here because three workspaces were just added.
                vm.ActiveWorkspace = vm.Workspaces.First();

                return vm;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Hands the selected snippet to the action supplied by the owner; it can execute only
        /// while something is selected. A null action throws inside the try and is reported through
        /// the controller.
        /// </summary>
        public RelayCommand LoadSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            LoadSnippetAction(SelectedSnippet.SnippetNode.Snippet);
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to load the snippet", ex);
                        }
                    },
                    () => SelectedSnippet != null);
            }
        }

        /// <summary>
        /// Lets the user pick a snippet through the controller's dialog; a cancelled dialog returns
        /// null and nothing is loaded. It is enabled only once CanBrowseAndLoadSnippet has been set
        /// true, as it starts false.
        /// </summary>
        public RelayCommand BrowseAndLoadSnippetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            var atlasSnippet = Atlas.OpenSnippetDialog();
                            if (atlasSnippet != null)
                            {
                                LoadSnippetAction(atlasSnippet);
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to load snippet", ex);
                        }
                    },
                    () => CanBrowseAndLoadSnippet);
            }
        }

        private bool _canBrowseAndLoadSnippet;
        public bool CanBrowseAndLoadSnippet
        {
            get { return _canBrowseAndLoadSnippet; }
            set { Set(() => CanBrowseAndLoadSnippet, ref _canBrowseAndLoadSnippet, value); }
        }

        /// <summary>
        /// Each read returns a new fixed-size array, so callers cannot change the shared list, and
        /// calling Add on it throws NotSupportedException.
        /// </summary>
        public static IList<SnippetPresentationType> ReportingTypes
        {
            get
            {
                return new[]
                {
                    SnippetPresentationType.Balance,
                    SnippetPresentationType.Table,
                    SnippetPresentationType.ReportMatrix,
                    SnippetPresentationType.ReportList,
                    SnippetPresentationType.ReportPivotTable,
                    SnippetPresentationType.ReportSummary,
                    SnippetPresentationType.Lookup
                };
            }
        }
        /// <summary>
        /// Upload snippet types, returned as a new fixed-size array like ReportingTypes.
        /// </summary>
        public static IList<SnippetPresentationType> UploadTypes
        {
            get
            {
                return new[]
                {
                    SnippetPresentationType.Append,
                    SnippetPresentationType.Update,
                    SnippetPresentationType.Replace,
                    SnippetPresentationType.Journal
                };
            }
        }
        /// <summary>
        /// Holds only the batch task type, again as a new array on each read.
        /// </summary>
        public static IList<SnippetPresentationType> BatchTypes
        {
            get
            {
                return new[]
            {
                SnippetPresentationType.BatchTask
            };
            }
        }

        private IList<SnippetPresentationType> _supportedSnippetTypes;
        /// <summary>
        /// Created empty on first read, and an empty list makes LoadSnippets accept every snippet
        /// type. A new value takes effect only on the next LoadSnippets.
        /// </summary>
        public IList<SnippetPresentationType> SupportedSnippetTypes
        {
            get { return _supportedSnippetTypes ?? (_supportedSnippetTypes = new List<SnippetPresentationType>()); }
            set { _supportedSnippetTypes = value; }
        }

        private CommonViewState _viewState;
        public CommonViewState ViewState
        {
            get { return _viewState; }
            set { Set(() => ViewState, ref _viewState, value); }
        }

        /// <summary>
        /// Switches to search view and rebuilds results from the workspaces already loaded. With
        /// empty filter text the view becomes search with empty results.
        /// </summary>
        public RelayCommand BeginSearchCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            ViewState = CommonViewState.Search;
                            Search(FilterText);
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Unexpected error when performing search.", ex);
                        }
                    });
            }
        }

        /// <summary>
        /// Returns to the normal view and clears the filter; SearchResult keeps its old groups
        /// until the next search. The focus callback is optional.
        /// </summary>
        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            ViewState = CommonViewState.Normal;
                            FilterText = string.Empty;
                            FocusSearchBoxCallback?.Invoke();
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Unexpected error when cancelling search.", ex);
                        }
                    });
            }
        }

        public Action FocusSearchBoxCallback { get; set; }

        private string _filterText;
        /// <summary>
        /// Never returns null: an unset or null value reads as an empty string.
        /// </summary>
        public string FilterText
        {
            get { return _filterText ?? ""; }
            set { Set(() => FilterText, ref _filterText, value); }
        }

        /// <summary>
        /// Matches titles case-insensitively by upper-casing both sides: a filter of report matches
        /// Sales Report because SALES REPORT contains REPORT. Results are ordered newest first by
        /// LastWrite, and the stable sort keeps active-workspace snippets first on ties. They are
        /// then grouped by workspace title and directory, each group following the order of its
        /// first item.
        /// </summary>
        private void Search(string searchText)
        {
            // Both results are reset first, so an empty filter leaves no stale groups.
            SearchResult.Clear();
            ActiveWorkspaceSearchResult = null;

            if (!string.IsNullOrEmpty(searchText))
            {
                IEnumerable<SnippetNode2> matchingSnippets;
                // Searches only what LoadSnippets last loaded, including snippets marked
                // invisible.
                matchingSnippets = Workspaces.SelectMany(ws => ws.Groups.SelectMany(g => g.Snippets).Where(snippet => snippet.SnippetNode.Title.ToUpperInvariant().Contains(searchText.ToUpperInvariant())));
                if (ActiveWorkspace != null)
                {
                    matchingSnippets = matchingSnippets.OrderBy(snippet => snippet.SnippetNode.Workspace.Equals(ActiveWorkspace.Workspace.Title) ? -1 : 1).ToList();
                }
                matchingSnippets = matchingSnippets.OrderByDescending(snippet => snippet.SnippetNode.LastWrite);
                foreach (var byWs in matchingSnippets.GroupBy(snippet => snippet.SnippetNode.Workspace))
                {
                    string word = byWs.Key;
                    bool active = false;
                    if (ActiveWorkspace != null)
                    {
                        // The workspace group whose title equals the active workspace's, ignoring
                        // case, becomes its own result for the first search tab; all others go
                        // into SearchResult.
                        active = ActiveWorkspace.Title.Equals(word, StringComparison.InvariantCultureIgnoreCase);
                    }
                    SearchWorkspaceGroup g = new SearchWorkspaceGroup() { Label = word };
                    foreach (var byFolder in byWs.GroupBy(item => item.SnippetNode.DirectoryName))
                    {
                        // Folder groups built here have this view model as both owner and
                        // callback, like those from LoadSnippets.
                        SnippetFolderGroup group = new SnippetFolderGroup(byFolder.Key, this) { Callback = this };
                        group.Snippets.AddRange(byFolder);
                        g.Groups.Add(group);
                    }
                    if (active)
                    { 
                        ActiveWorkspaceSearchResult = g;
                    }
                    else
                    {
                        SearchResult.Add(g);
                    }
                }

                // An empty property name tells WPF bindings that every property changed; this runs
                // only when the filter is not empty.
                RaisePropertyChanged("");
            }
        }

        public ObservableCollection<SearchWorkspaceGroup> SearchResult
        {
            get { return _searchResult; }
        }

        private SearchWorkspaceGroup _activeWorkspaceSearchResult;
        public SearchWorkspaceGroup ActiveWorkspaceSearchResult
        {
            // Never returns null; without a result an empty group is returned.
            get { return _activeWorkspaceSearchResult ?? new SearchWorkspaceGroup(); }
            set { Set(() => ActiveWorkspaceSearchResult, ref _activeWorkspaceSearchResult, value); }
        }

        /// <summary>
        /// Maps a query presentation type to the snippet types it can switch to. Only Balance and
        /// Table are handled, and any other value throws.
        /// </summary>
        public static SnippetPresentationType[] GetSwitchableTypes(QueryPresentationType type)
        {
            switch (type)
            {
                case QueryPresentationType.Balance:
                    return new []{ SnippetPresentationType.Balance};
                case QueryPresentationType.Table:
                    return new[] { SnippetPresentationType.Table };
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// Maps an upload query type to its snippet type, for example FindReplace to Replace and
        /// Batch to BatchTask; unknown values throw.
        /// </summary>
        public static SnippetPresentationType GetSupportedType(UploadQueryType type)
        {
            switch (type)
            {
                case UploadQueryType.Append:
                    return SnippetPresentationType.Append;
                case UploadQueryType.Update:
                    return SnippetPresentationType.Update;
                case UploadQueryType.FindReplace:
                    return SnippetPresentationType.Replace;
                case UploadQueryType.Journal:
                    return SnippetPresentationType.Journal;
                case UploadQueryType.Batch:
                    return SnippetPresentationType.BatchTask;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        public RelayCommand ManageSnippetsCommand
        {
            get
            {
                return new RelayCommand(
                    this.OnManageSnippets,
                    () => this.IsSnippetsManagementEnabled);
            }
        }

        /// <summary>
        /// Opens the manager on the active workspace's directories and shows it in a window through
        /// the owner's callback. Any failure, including having no active workspace, is reported
        /// through the controller.
        /// </summary>
        private void OnManageSnippets()
        {
            try
            {
                this.SnippetsManager.ShowDirectorySelector(ActiveWorkspace.Workspace);

                ShowDialogParameter parameter = ShowDialogParameter.CreateWindow(this.SnippetsManager).SetTitle("MANAGE SNIPPETS");
                this.Callback.ShowPopup(parameter);
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Unexpected error when managing snippets", ex);
            }
        }

        /// <summary>
        /// Set true in the constructor. Its value is also copied into the shared dialog panes when
        /// they are first created.
        /// </summary>
        public bool IsSnippetsManagementEnabled { get; set; }

        /// <summary>
        /// The data object carries only a marker format whose value and text are both the format
        /// name; the snippet itself goes to the controller. Anything other than a SnippetNode2
        /// yields an empty data object, and the controller is not told.
        /// </summary>
        public DataObject BeginDrag(object dataContext)
        {
            const string dataFormat = "AtlasSnippet";

            var snippet = dataContext as SnippetNode2;

            var data = new DataObject();

            if (snippet != null)
            {
                data.SetData(dataFormat, dataFormat);
                data.SetText(dataFormat);
                this.Atlas.BeginDragSnippet(snippet.SnippetNode.Snippet);
            }  

            return data;
        }

        /// <summary>
        /// End and cancel are passed to the controller, which holds the snippet given at BeginDrag.
        /// </summary>
        public void EndDrag()
        {
            this.Atlas.EndDragSnippet();
        }

        public void CancelDrag()
        {
            this.Atlas.CancelDragSnippet();
        }

        private Predicate<SnippetNode> ShowSnippet { get; set; }
        private IAtlasController Atlas { get; set; }
        /// <summary>
        /// Created once by CreateSnippetNode and shared by every node, across reloads.
        /// </summary>
        private SnippetOperationDialogPanes SnippetDialogPanes { get; set; }

        /// <summary>
        /// Reads every snippet file from disk on each enumeration and yields matching nodes lazily.
        /// Unlike LoadSnippets it applies no type filter and no ShowSnippet predicate; files that
        /// fail to load are skipped.
        /// </summary>
        public static IEnumerable<SnippetNode> SearchSnippets(IAtlasController atlas, string searchText)
        {
            foreach (var ws in atlas.Workspaces)
            {
                foreach (var file in ws.GetSnippets())
                {
                    SnippetNode node = CreateNode(file, ws);
                    if (node != null && node.Title.ToUpperInvariant().Contains(searchText.ToUpperInvariant()))
                    {
                        yield return node;
                    }
                }
            }
        }

        private SnippetNode2 CreateSnippetNode(SnippetFileInfo file, IWorkspace workspace)
        {
            SnippetNode2 node = null;

            try
            {
                // Its change action reloads the whole library, so any operation made through a
                // node's panes refreshes the view.
                this.SnippetDialogPanes = this.SnippetDialogPanes ?? new SnippetOperationDialogPanes(
                this.Atlas,
                this.Callback.ShowPopup)
                {
                    AreSnippetOperationsEnabled = this.IsSnippetsManagementEnabled,
                    SnippetsChangedAction = () =>
                    {
                        this.ViewState = CommonViewState.Normal;
                        this.LoadSnippets();
                    }
                };

                SnippetNode snippetNode = CreateNode(file, workspace);
                if (snippetNode != null)
                {
                    // A null predicate shows every snippet.
                    snippetNode.IsVisible = ShowSnippet == null || ShowSnippet(snippetNode);
                    node = new SnippetNode2(this.Atlas, snippetNode, this.SnippetDialogPanes, this);
                }
            }
            catch
            {
                // Any failure while creating the node drops that file from the library instead of
                // stopping the load.
                node = null;
            }

            return node;
        }

        private static SnippetNode CreateNode(SnippetFileInfo file, IWorkspace workspace)
        {
            SnippetNode node = null;

            // The last write time is read from the file system before loading, so search can sort
            // by it.
            FileInfo fi = new FileInfo(file.FileName);
            DateTime lastWrite = fi.LastWriteTime;
            try
            {
                var snippet = workspace.LoadSnippet(file.FileName);
                node = new SnippetNode(file, snippet);
                node.DirectoryName = file.QueryInfo.Directory;
                node.LastWrite = lastWrite;
                node.Workspace = workspace.Title;
            }
            catch
            {
                // A snippet that fails to load gives null, and callers skip it.
                node = null;
            }

            return node;
        }

        public HelpViewModel Help { get; set; }

        /// <summary>
        /// Returns to the normal view before reloading, because the search groups hold nodes from
        /// the previous load.
        /// </summary>
        public void OnSnippetDeleted()
        {
            this.ViewState = CommonViewState.Normal;
            this.LoadSnippets();
        }

        /// <summary>
        /// Handled like a delete: normal view, then a full reload, so the copy appears in its
        /// folder.
        /// </summary>
        public void OnSnippetDuplicated(string duplicatedFileName)
        {
            this.ViewState = CommonViewState.Normal;
            this.LoadSnippets();
        }

        /// <summary>
        /// Handled like a delete, so the renamed snippet is regrouped under its new title.
        /// </summary>
        public void OnSnippetRenamed()
        {
            this.ViewState = CommonViewState.Normal;
            this.LoadSnippets();
        }

        private int _activeSearchTabIndex;
        /// <summary>
        /// Index 0 selects the active workspace's results in GetActiveViewSnippetNodes; any other
        /// index selects all other workspaces.
        /// </summary>
        public int ActiveSearchTabIndex
        {
            get
            {
                return _activeSearchTabIndex;
            }
            set { Set(() => ActiveSearchTabIndex, ref _activeSearchTabIndex, value); }
        }
    }
}
