/*
 * Hosts the query inspector in the task pane and decides, each time a query is to be shown,
 * whether to reload it or keep what is on screen. A snapshot of the last loaded query is kept in
 * _lastQueryVm and compared with the inspector's live view model to detect unsaved edits. If edits
 * exist and the user refuses to discard them, the document control of the query being edited is
 * selected again. When the inspector reports a save, the snapshot is rebuilt and the update goes
 * to the supplied callback. The Insert or Update button label follows the query-selection state.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using RalsaZo.Atlas.Controls.MVM.Wizards;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    public class QueryInspector : IInspectorCallback
    {
        public QueryInspector(IAtlasController atlas, AtlasTaskPane pane, string inspectorTitle, System.Action<RunQueryParameter> updateQueryCallback, System.Action<RunQueryParameter> updateQueryPaneCallback, Func<ClientQueryVM, bool> getIsInsertingQuery)
        {
            Atlas = atlas;
            Pane = pane;
            InspectorTitle = inspectorTitle;
            UpdateQueryCallback = updateQueryCallback;
            UpdateQueryPaneCallback = updateQueryPaneCallback;
            GetIsInsertingQuery = getIsInsertingQuery;

            // The inspector view model calls back into this object through IInspectorCallback, so
            // it is created with this as its owner.
            Inspector = new InspectorViewModel(this)
            {
                Title = InspectorTitle
            };

            if (Atlas?.State != null)
            {
                // Subscribes through the WPF weak event manager, so the application state does not
                // keep this inspector alive. It listens only for IsQuerySelected changes.
                PropertyChangedEventManager.AddHandler(Atlas.State, OnQuerySelectionChanged, nameof(ApplicationState.IsQuerySelected));
            }

            UpdateInspectorButtonLabel();
        }

        private void OnQuerySelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateInspectorButtonLabel();
        }

        private void UpdateInspectorButtonLabel()
        {
            // The predicate receives the query currently in the inspector, which can be null
            // before any query is loaded.
            var label = GetIsInsertingQuery(Inspector.ClientQueryVm) ? "Insert" : "Update";
            Inspector.InsertButtonLabel = label;
        }

        /// <summary>
        /// Snapshot produced by its own loader call when a query is shown or saved. Comparing it
        /// with the inspector's view model shows whether there are unsaved edits.
        /// </summary>
        private ClientQueryVM _lastQueryVm;

        public IAtlasController Atlas { get; set; }

        private InspectorViewModel Inspector { get; }

        private string InspectorTitle { get; }

        public AtlasTaskPane Pane { get; }

        public InspectorTab ActiveTab => Inspector.GetActiveTab();

        private System.Action<RunQueryParameter> UpdateQueryCallback { get; }

        private System.Action<RunQueryParameter> UpdateQueryPaneCallback { get; }

        private Func<ClientQueryVM, bool> GetIsInsertingQuery { get; }

        /// <summary>
        /// Set when ShowInspector loads a query, so it names the query the inspector shows. Saves
        /// pass it on as the previous query.
        /// </summary>
        private ClientQuery PreviousQuery { get; set; }

        public void ShowInspector(ClientQuery query, ShowInspectorOption option)
        {
            // Guard against re-entry: a nested call made while one is in progress returns at once,
            // until the finally block clears the flag.
            if (_isShowingInspector)
                return;

            _isShowingInspector = true;

            try
            {
                bool shouldLoadQuery;

                var clearNavigation = option.ClearNavigation;
                var forceLoadQuery = option.ForceLoadQuery;
                var activeTab = option.ActiveTab;

                // The checks run in order and the first match decides. It reloads when the
                // inspector is not the active page (its state is then dropped), when nothing was
                // loaded yet, when the last show was for a snippet, or when the last query's
                // document control no longer exists. The same query reloads only if forced. A
                // different query reloads if there are no edits, or otherwise only after the user
                // agrees to discard them.
                if (!InspectorPaneVisible())
                {
                    _lastQueryVm = null;
                    LastOptions = null;
                    shouldLoadQuery = true;
                }
                else if (_lastQueryVm == null)
                {
                    shouldLoadQuery = true;
                }
                else if (LastOptions != null && LastOptions.IsSnippet)
                {
                    shouldLoadQuery = true;
                }
                else if (IsFormula(query))
                {
                    shouldLoadQuery = true;
                }
                else if (!IsLastQueryObjectExists())
                {
                    shouldLoadQuery = true;
                }
                else if (IsSameQueryAsCurrent(query))
                {
                    // Example: the last title is "Q1" and the incoming ContentControlTitle is
                    // "Q1". With ForceLoadQuery false, the inspector is left as it is, edits
                    // included.
                    shouldLoadQuery = forceLoadQuery;
                }
                else if (!InspectorHasChanges())
                {
                    shouldLoadQuery = true;
                }
                else
                {
                    if (PromptDiscardChanges())
                    {
                        shouldLoadQuery = true;
                    }
                    else
                    {
                        shouldLoadQuery = false;

                        // Declining keeps the edits and selects the control whose Id matches the
                        // query being edited, so the document selection matches what the inspector
                        // shows.
                        var contentControlEntry = Atlas.Core.GetDocumentControls().FirstOrDefault(entry => string.Equals(entry.Id, _lastQueryVm.Title));
                        if (contentControlEntry != null)
                        {
                            Atlas.Core.SelectControl(contentControlEntry);
                        }
                    }
                }

                // Stored even when nothing reloads, so the snippet check above always sees the
                // options of the previous call.
                LastOptions = option;

                if (shouldLoadQuery)
                {
                    PreviousQuery = query;
                    var loader = NewQueryLoader.Create(Atlas);

                    // The snapshot is refreshed in step with the inspector, so a freshly loaded
                    // query compares as unchanged.
                    _lastQueryVm = loader.Load(query);
                    Pane.GetTaskPane().Visible = true;

                    Inspector.LoadClientQuery(query);

                    // Navigation changes only when the inspector is not already on top, so an open
                    // inspector keeps its history. With ClearNavigation set, earlier pages are
                    // dropped before the inspector is pushed.
                    if (Pane.Navigation.Active != Inspector)
                    {
                        if (clearNavigation)
                        {
                            Pane.Navigation.Clear();
                        }

                        Pane.Navigation.PushActive(Inspector, false);
                    }

                    // After a reload, UseLastActiveTab keeps the tab the user was on. Otherwise
                    // the option's ActiveTab is shown.
                    if (!option.UseLastActiveTab)
                    {
                        Inspector.ActivateTab(activeTab);
                    }
                }

                // Runs on every completed call, whether or not a reload happened.
                UpdateInspectorButtonLabel();

            }
            finally
            {
                _isShowingInspector = false;
            }
        }

        private bool IsFormula(ClientQuery query)
        {
            return false;
        }

        private ShowInspectorOption LastOptions { get; set; }

        private bool InspectorPaneVisible()
        {
            return Pane.Navigation.Active == Inspector;
        }

        private bool PromptDiscardChanges()
        {
            var result = Atlas.View.ShowMessage("Inspector contains changes. Discard changes?", "Unsaved changes", MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }

        private bool _isShowingInspector;

        private bool InspectorHasChanges()
        {
            // With no snapshot, any query present in the inspector counts as a change.
            if (_lastQueryVm == null)
            {
                if (Inspector.ClientQueryVm != null)
                    return true;

                return false;
            }

            var comparer = new QueryViewModelComparer();
            return !comparer.AreEqual(_lastQueryVm, Inspector.ClientQueryVm);
        }

        private bool IsLastQueryObjectExists()
        {
            if (_lastQueryVm == null)
                return false;

            // A query without a title cannot be matched to a document control, so it is treated as
            // gone, which forces a reload.
            if (string.IsNullOrEmpty(_lastQueryVm.Title))
                return false;

            return Atlas.Core.GetDocumentControls().Any(item => string.Equals(item.Id, _lastQueryVm.Title));
        }

        private bool IsSameQueryAsCurrent(ClientQuery query)
        {
            var title = _lastQueryVm?.Title;
            if (!string.IsNullOrEmpty(title))
            {
                return string.Equals(title, query.ContentControlTitle);
            }

            return false;
        }

        #region Implements IInspectorCallback

        void IInspectorCallback.OnUpdated(ClientQuery query)
        {
            var loader = NewQueryLoader.Create(Atlas);
            // The saved query becomes the new snapshot, so the inspector no longer reports changes
            // against the earlier version.
            _lastQueryVm = loader.Load(query);

            // Runs the saved query with the cache skipped, passes the query that was shown before
            // the edit, and marks it as an insert.
            var parameter = new RunQueryParameter(query, CacheRunMode.Skip).SetPreviousQuery(PreviousQuery).SetInsert();
            UpdateQueryCallback(parameter);
        }

        #endregion

        private void OnWizardMergeWithSnippet(QueryWizard wizard, AtlasSnippet snippet, QueryPresentationType type)
        {
            // There is nothing to merge without a snippet or a query open in the inspector.
            if (snippet == null || Inspector.ClientQueryVm == null)
                return;

            // The merge runs only inside the callback, after the snippet's connections have been
            // checked. If the check fails, an error is shown and the current query is left
            // untouched.
            VerifyConnectionViewModel.VerifyConnection(snippet.Queries, (verify) =>
            {
                if (verify)
                {
                    try
                    {
                        // Only the snippet's first client query is merged.
                        var snippetClientQuery = snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
                        if (snippetClientQuery != null)
                        {
                            var loader = NewQueryLoader.Create(Atlas);
                            var snippetQueryVm = loader.Load(snippetClientQuery);

                            var currentQuery = Inspector.ClientQueryVm;

                            foreach (var masterQuery in snippetQueryVm.ServerQueryVms)
                            {
                                // Each server query from the snippet is added to the master query
                                // in the current query that has the same master id.
                                currentQuery.MasterQueryVms[currentQuery.MasterQueryIndexGet(masterQuery.MasterQueryVmId)].ServerQueryVms.Add(masterQuery);

                                if (masterQuery.Relation == null)
                                {
                                    // A query without a relation gets a new one holding a single
                                    // empty field join, so every merged query has at least one
                                    // join.
                                    masterQuery.Relation = new NewRelation();

                                    masterQuery.Relation.FieldJoins.Add(new NewFieldJoin());
                                }

                                foreach (var fieldJoin in masterQuery.Relation.FieldJoins)
                                {
                                    if (fieldJoin.SourceField != null)
                                    {
                                        // Source fields are rebound to find their position in the
                                        // current query's server query list instead of the
                                        // snippet's list.
                                        fieldJoin.SourceField.GetSourceIndex = q => currentQuery.ServerQueryVms.IndexOf(q);
                                    }
                                }
                            }

                            foreach (var field in snippetQueryVm.OutputFields)
                            {
                                currentQuery.OnAddOutputField(field, 0);
                            }

                            // The merged view model is reloaded into the inspector. Unlike
                            // ShowInspector, the navigation is always cleared before the inspector
                            // is pushed, and the snapshot is not updated.
                            Inspector.LoadQueryViewModel(currentQuery);

                            Pane.GetTaskPane().Visible = true;
                            if (Pane.Navigation.Active != Inspector)
                            {
                                Pane.Navigation.Clear();
                                Pane.Navigation.PushActive(Inspector, false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to merge snippet", ex);
                    }
                }
                else
                {
                    Atlas.ShowErrorMessage("One or more invalid connection. Unable to merge query");
                }
            }, Atlas);
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            Pane.ShowPopup(parameter);
        }
    }

    /// <summary>
    /// Settings for one ShowInspector call. IsSnippet is also remembered, so the next call reloads.
    /// </summary>
    public class ShowInspectorOption
    {
        public bool IsSnippet { get; set; } = false;

        public bool ForceLoadQuery { get; set; }

        public bool ClearNavigation { get; set; }

        public bool UseLastActiveTab { get; set; }

        public InspectorTab ActiveTab { get; set; }

        public ShowInspectorOption(bool forceLoadQuery, bool clearNavigation)
        {
            this.ForceLoadQuery = forceLoadQuery;
            this.ClearNavigation = clearNavigation;
        }
    }
}
