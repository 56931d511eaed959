/*
 * Drives the step-by-step flow for defining a new upload or batch. An options page with a snippet
 * library is pushed on the outer navigation stack first. A single QueryPaneWizard page then hosts
 * the connection, table, field and filter steps. The chosen connection, upload type, title and
 * templates build up in the shared Query; each step reads it to prefill its selection, and
 * OnWizardCompleted turns it into the final query through NewUploadQueryBuilder. Each step's
 * handler pushes the next page, so the upload type decides the route, while loading a snippet
 * skips the steps and reports the snippet's query straight to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Uploads.NewOptions;
using RalsaZo.Atlas.Controls.MVM.Uploads.UploadFieldSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards;
using RalsaZo.Atlas.Controls.MVM.Wizards.FilterSelector;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard
{
    /// <summary>
    /// Acts as the callback for every page it creates, so the page view models report back into the
    /// handlers below.
    /// </summary>
    public class UploadBatchWizard :
        ISnippetsLibraryManagerCallback,
        INewUploadBatchOptionsCallback,
        ITableSelectorCallback,
        IUploadFieldSelectorCallback,
        IFilterSelectorCallback
    {
        public UploadBatchWizard(IAtlasController atlas, IUploadBatchWizardCallback callback, IAtlasTaskPane pane)
        {
            Atlas = atlas;
            Callback = callback;
            Pane = pane;
            Wizard = new QueryPaneWizard();
        }

        /// <summary>
        /// Earlier page view models are kept so they can be cleaned up when their step is rebuilt
        /// after the user goes back and forward again.
        /// </summary>
        private FilterSelectorViewModel LastFilterStep { get; set; }

        private UploadFieldSelectorViewModel LastTemplate1FieldsStep;
        private UploadFieldSelectorViewModel LastTemplate2FieldsStep;

        /// <summary>
        /// Definition under construction. It is set to null when a new flow starts, created on the
        /// first upload type choice, and then shared by all steps.
        /// </summary>
        private NewUploadQuery Query { get; set; }

        public IAtlasController Atlas { get; set; }
        private IUploadBatchWizardCallback Callback { get; set; }
        private IAtlasTaskPane Pane { get; }

        private QueryPaneWizard Wizard { get; set; }
        /// <summary>
        /// Outer navigation owned by the callback; the options page and the wizard are pages on it,
        /// while the wizard's own steps live in Wizard.Items.
        /// </summary>
        private Navigation Navigation => Callback.Navigation;

        #region Steps

        /// <summary>
        /// Drops any pages ahead of the active one before adding, so stepping back and choosing a
        /// different connection or table discards the later pages built from the old choice.
        /// </summary>
        private void PushWizardStep(QueryWizardItem page)
        {
            Wizard.ClearForwardHistory();
            Wizard.Items.Add(page);
            Wizard.SetActive(page, true);
        }

        #endregion

        #region New Upload Page

        public void ShowNewUpload()
        {
            ShowNewWizard(false);
        }

        public void ShowNewBatch()
        {
            ShowNewWizard(true);
        }

        private void ShowNewWizard(bool isBatch)
        {
            // Clearing Query makes the new flow start from empty choices rather than from the
            // previous definition.
            Query = null;
            Navigation.ClearForwardHistory();
            ShowNewOptions(isBatch);
        }


        private void ShowNewOptions(bool isBatch)
        {
            var snippetTypes = isBatch
                ? SnippetsLibrarySelectorViewModel.BatchTypes
                : SnippetsLibrarySelectorViewModel.UploadTypes;

            // The {0} placeholder is passed unformatted to the options view model.
            var defaultTitle = "New {0}";
            NewUploadType type = isBatch ? NewUploadType.Batch : NewUploadType.Append;

            // For an upload with an existing Query, the title is prefixed with its main table name
            // and the options page preselects its current upload type; a batch always starts as
            // Batch with the plain title.
            if (!isBatch)
            {
                if (Query != null)
                {
                    var primaryDataSourceName = Query.Template1?.ServerQueryVm?.PrimaryDataSource?.Name;
                    if (!string.IsNullOrEmpty(primaryDataSourceName))
                    {
                        defaultTitle = primaryDataSourceName + " {0}";
                    }

                    switch (Query.UploadType)
                    {
                        case UploadQueryType.Append:
                            type = NewUploadType.Append;
                            break;
                        case UploadQueryType.Update:
                            type = NewUploadType.Update;
                            break;
                        case UploadQueryType.FindReplace:
                            type = NewUploadType.FindReplace;
                            break;
                        case UploadQueryType.Journal:
                            type = NewUploadType.Journal;
                            break;
                        default:
                            break;
                    }
                }
            }

            var optionsViewModel = new NewUploadBatchOptionsViewModel(Atlas, this, type, defaultTitle, isBatch);
            // The start page's library accepts every snippet of the allowed upload or batch types,
            // and LoadSnippet finishes the flow without any steps.
            var snippetsViewModel = new SnippetsLibrarySelectorViewModel(Atlas, _ => true, Callback, LoadSnippet) { Help = HelpViewModel.CreateFeatureHelp(Atlas ,HelpFeatureCodes.Upload.Snippets), SupportedSnippetTypes = snippetTypes };
            snippetsViewModel.CanBrowseAndLoadSnippet = true;
            snippetsViewModel.LoadSnippets();

            var viewModel = new NewUploadBatchContainerViewModel(Atlas, optionsViewModel, snippetsViewModel, isBatch);
            // Back from the options page returns to whatever page was on the navigation stack
            // before it.
            viewModel.BackCommand = Navigation.PreviousCommand;

            Navigation.ClearForwardHistory();
            Navigation.Push(viewModel);
            Navigation.SetActive(viewModel, true);
        }
        #endregion

        #region Connection Selector Page

        private void ShowConnectionSelector()
        {
            // Prefills the previously chosen connection name, or empty when there is none.
            var connectionName = string.Empty;
            if (Query != null && Query.Connection != null)
            {
                connectionName = Query.Connection.Name;
            }
            var viewModel = new ConnectionSelectorViewModel(Atlas, OnSelectConnection,  GetUploadServices, connectionName);
            // This is the first wizard step, so Back leaves the wizard through the outer
            // navigation instead of moving within it.
            var page = new QueryWizardItem(Wizard)
            {
                Title = "Data sources",
                Content = viewModel,
                BackCommand = Navigation.PreviousCommand,
                NextCommand = viewModel.NextCommand
            };
            PushWizardStep(page);
        }
        #endregion

        #region  Table Selector

        private void ShowTemplate1Tables()
        {
            // Prefills the header table name so that returning to this page keeps the earlier
            // choice; OnSetTemplate1DataSource receives the selection.
            var tableName = string.Empty;
            if (Query.Template1 != null
                && Query.Template1.ServerQueryVm != null
                && Query.Template1.ServerQueryVm.PrimaryDataSource != null)
            {
                tableName = Query.Template1.ServerQueryVm.PrimaryDataSource.Name;
            }
            var viewModel = new DataSourceBuilderViewModel(this, OnSetTemplate1DataSource, Query.Connection, tableName);
            var page = new QueryWizardItem(Wizard)
            {
                Title = Query.Connection.Name,
                Content = viewModel,
                NextCommand = viewModel.NextCommand,
                BackCommand = Wizard.PreviousItemCommand
            };

            PushWizardStep(page);
        }


        /// <summary>
        /// Journal only: picks the lines table, whose template becomes the second upload template
        /// with the header as its parent.
        /// </summary>
        private void ShowLinesTable()
        {
            var tableName = string.Empty;
            if (Query.Template2 != null && Query.Template2.ServerQueryVm != null && Query.Template2.ServerQueryVm.PrimaryDataSource != null)
            {
                tableName = Query.Template2.ServerQueryVm.PrimaryDataSource.Name;
            }
            var viewModel = new DataSourceBuilderViewModel(this, OnSetLineTemplateDataSource, Query.Connection, tableName);
            var page = new QueryWizardItem(Wizard)
            {
                Title = Query.Connection.Name,
                Content = viewModel,
                NextCommand = viewModel.NextCommand,
                BackCommand = Wizard.PreviousItemCommand
            };

            PushWizardStep(page);
        }

        #endregion

        #region Upload Field Selector
        private QueryWizardItem ShowTemplate1Fields()
        {
            var template = Query.Template1;
            var templateQuery = template.ServerQueryVm;
            // Releases the field selector from an earlier visit to this step before replacing it.
            LastTemplate1FieldsStep?.Cleanup();
            var viewModel = LastTemplate1FieldsStep = new UploadFieldSelectorViewModel(this, Query, template, false, OnTemplate1FieldsCompleted);

            // The snippets offered here must use this template's connection and main table and
            // match the current upload type, so a loaded one fits the choices already made.
            var snippets = new SnippetsLibrarySelectorViewModel(Atlas,
                snippet =>
                {
                    var connectionName = templateQuery.ConnectionName;
                    var tableName = templateQuery.PrimaryDataSource.Name;
                    return snippet.UsesDataSource(connectionName, tableName);
                }, this, LoadSnippet);

            snippets.SupportedSnippetTypes = new[]
            {
                SnippetsLibrarySelectorViewModel.GetSupportedType(Query.UploadType)
            };
            snippets.LoadSnippets();
            viewModel.SnippetsLibrary = snippets;

            var page = new UploadFieldWizardItem(Wizard)
            {
                Title = templateQuery.PrimaryDataSource.DisplayLabel,
                Content = viewModel,
                NextCommand = viewModel.NextCommand,
                BackCommand = Wizard.PreviousItemCommand
            };

            // Returned so the caller can mark it as the last step for Append and Update.
            PushWizardStep(page);
            return page;
        }

        private QueryWizardItem ShowTemplate1Filters()
        {
            var templateQuery = Query.Template1.ServerQueryVm;
            LastFilterStep?.Cleanup();
            var viewModel = LastFilterStep = new FilterSelectorViewModel(templateQuery, this, true, new List<IQueryProperties>());
            // The filter page always ends the FindReplace route, so its Next runs
            // OnWizardCompleted directly instead of a view model command.
            var page = new QueryWizardItem(Wizard)
            {
                Title = templateQuery.PrimaryDataSource.DisplayLabel,
                Content = viewModel,
                NextCommand = WizardCompletedCommand,
                BackCommand = Wizard.PreviousItemCommand
            };

            SetLastStep(page);
            PushWizardStep(page);
            return page;
        }

        /// <summary>
        /// Builds a new command on each read; each one runs OnWizardCompleted.
        /// </summary>
        public RelayCommand WizardCompletedCommand => new RelayCommand(OnWizardCompleted);

        private QueryWizardItem ShowLinesTemplateFields()
        {
            var template = Query.Template2;
            var templateQuery = template.ServerQueryVm;

            // Same cleanup-and-replace rule as the header fields, applied to the lines template.
            LastTemplate2FieldsStep?.Cleanup();
            var viewModel = LastTemplate2FieldsStep = new UploadFieldSelectorViewModel(this, Query, template, false, OnLinesTemplateFieldsCompleted);

            var snippets = new SnippetsLibrarySelectorViewModel(Atlas,
                snippet =>
                {
                    var connectionName = templateQuery.ConnectionName;
                    var tableName = templateQuery.PrimaryDataSource.Name;
                    return snippet.UsesDataSource(connectionName, tableName);
                }, this, LoadSnippet);

            snippets.SupportedSnippetTypes = new[]
            {
                SnippetsLibrarySelectorViewModel.GetSupportedType(Query.UploadType)
            };
            snippets.LoadSnippets();
            viewModel.SnippetsLibrary = snippets;

            var page = new UploadFieldWizardItem(Wizard)
            {
                Title = templateQuery.PrimaryDataSource.DisplayLabel,
                Content = viewModel,
                NextCommand = viewModel.NextCommand,
                BackCommand = Wizard.PreviousItemCommand
            };

            // For Journal, the lines fields page is always the last step.
            SetLastStep(page);
            PushWizardStep(page);
            return page;
        }

        private bool IsAutoDefaultConnection()
        {
            // True only when exactly one service is non-cache and upload-enabled; the connection
            // page is then skipped. Zero or several such services both show the selector.
            return GetUploadServices().Count == 1;
        }
        #endregion

        #region Event Handlers

        // called from new wizard
        public void OnSelectNew(string title, NewUploadType newUploadType)
        {
            // The upload types start the wizard; Batch only hands the title to the callback and
            // touches neither Query nor the wizard.
            switch (newUploadType)
            {
                case NewUploadType.Append:
                case NewUploadType.Update:
                case NewUploadType.FindReplace:
                case NewUploadType.Journal:
                {
                    UploadQueryType type;
                    // Counts the pages this route will show. The connection page adds one when it
                    // is not skipped. Append and Update add table and fields, FindReplace adds
                    // filters as well, and Journal adds lines table and lines fields. For example,
                    // Journal with three upload services gives 1 + 4 = 5, and Append with one
                    // service gives 2.
                    int steps = 0;
                    bool isAutoDefaultConnection = IsAutoDefaultConnection();
                    if (!isAutoDefaultConnection)
                    {
                        steps++;
                    }

                    switch (newUploadType)
                    {
                        case NewUploadType.Append:
                            type = UploadQueryType.Append;
                            steps += 2;
                            break;
                        case NewUploadType.Update:
                            type = UploadQueryType.Update;
                            steps += 2;
                            break;
                        case NewUploadType.FindReplace:
                            type = UploadQueryType.FindReplace;
                            steps += 3;
                            break;
                        case NewUploadType.Journal:
                            type = UploadQueryType.Journal;
                            steps += 4;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(newUploadType), newUploadType, null);
                    }

                    // An existing Query is reused, so earlier connection and template choices
                    // survive going back to the options page and picking again.
                    if (Query == null)
                    {
                        Query = new NewUploadQuery();
                    }

                    Query.UploadType = type;
                    Query.Title = title;
                    // The wizard is reset before it is pushed as one page on the outer navigation.
                    Wizard.Items.Clear();
                    Wizard.NumSteps = steps;

                    Navigation.ClearForwardHistory();
                    Navigation.Push(Wizard);
                    Navigation.SetActive(Wizard, true);

                    // With a single service the connection is chosen automatically, and
                    // OnSelectConnection pushes the table page. That page then becomes the first
                    // step, so its Back is redirected to leave the wizard.
                    if (isAutoDefaultConnection)
                    {
                        var connection = GetUploadServices().First();
                        OnSelectConnection(connection);
                        Wizard.Active.BackCommand = Navigation.PreviousCommand;
                    }
                    else
                    {
                        ShowConnectionSelector();
                    }

                    break;
                }
                case NewUploadType.Batch:
                {
                    Callback.CreateNewBatch(title);
                    break;
                }
            }
        }

        private void OnSelectConnection(ServiceViewModel service)
        {
            // Templates are kept only when the same connection is chosen again. A different
            // connection, compared by name, or no earlier connection replaces the connection and
            // removes all templates, because their tables belong to the old one.
            if (Query.Connection == null || !service.EqualsConnection(Query.Connection.Name))
            {
                Query.Connection = NewDataConnection.Create(service);
                Query.UploadTemplates.Clear();
            }
            ShowTemplate1Tables();
        }

        private List<ServiceViewModel> GetUploadServices()
        {
            // Excludes cache services and services without upload enabled.
            return Atlas.Services.Where(item => item.IsCache == false && item.EnableUpload).ToList();
        }

        private void OnSetTemplate1DataSource(NewDataSource dataSource)
        {
            // Choosing the same table again keeps the existing header template and its field
            // choices. A different table, or none chosen before, builds a new template with
            // default upload fields; it replaces every template, including a Journal lines
            // template.
            bool isNewDataSource = true;
            if (Query.Template1 != null
                && Query.Template1.ServerQueryVm != null
                && Query.Template1.ServerQueryVm.PrimaryDataSource != null)
            {
                isNewDataSource = !Query.Template1.ServerQueryVm.PrimaryDataSource.Name.Equals(dataSource.Name);
            }

            if (isNewDataSource)
            {
                var serverQuery = new ServerQueryVM(Guid.Empty)
                {
                    Connection = Query.Connection
                };
                serverQuery.SetPrimaryDataSource(dataSource);
                var template = new UploadQueryTemplate(serverQuery)
                {
                    UploadType = Query.UploadType
                };
                NewUploadQuery.AddDefaultUploadFields(Atlas, template, dataSource);
                Query.UploadTemplates.Clear();
                Query.UploadTemplates.Add(template);
            }
            else
            {
                // The kept header takes the current upload type; a lines template stays only for Journal.
                Query.Template1.UploadType = Query.UploadType;
                if (Query.UploadType != UploadQueryType.Journal)
                {
                    var header = Query.UploadTemplates.Take(1).ToList();
                    Query.UploadTemplates.Clear();
                    Query.UploadTemplates.AddRange(header);
                }
            }
            var item = ShowTemplate1Fields();

            // Append and Update have no steps after the fields, so that page becomes the last
            // step; FindReplace and Journal mark later pages as last.
            switch (Query.UploadType)
            {
                case UploadQueryType.Append:
                case UploadQueryType.Update:
                    SetLastStep(item);
                    break;
            }
        }

        private void SetLastStep(WizardItem item)
        {
            // Relabels the Next button as Create and sets its command type to Insert.
            item.NextLabel = "Create";
            item.NextCommandType = WizardNextCommandType.Insert;
        }

        private void OnSetLineTemplateDataSource(NewDataSource dataSource)
        {
            // Same reuse rule as the header table, applied to the lines template.
            bool isNewDataSource = true;
            if (Query.Template2 != null
                && Query.Template2.ServerQueryVm != null
                && Query.Template2.ServerQueryVm.PrimaryDataSource != null)
            {
                isNewDataSource = !Query.Template2.ServerQueryVm.PrimaryDataSource.Name.Equals(dataSource.Name);
            }

            if (isNewDataSource)
            {
                var serverQuery = new ServerQueryVM(Guid.Empty)
                {
                    Connection = Query.Connection
                };
                serverQuery.SetPrimaryDataSource(dataSource);
                var template = new UploadQueryTemplate(serverQuery)
                {
                    UploadType = Query.UploadType,
                    ParentTemplate = Query.Template1
                };
                NewUploadQuery.AddDefaultUploadFields(Atlas, template, dataSource);
                // Keeps only the first template, the header, and appends the new lines template
                // after it, which replaces any earlier lines template. Without a header there is
                // nothing to parent the lines to, so it throws.
                var children = Query.UploadTemplates.Take(1).ToList();
                if (children.Count != 1)
                {
                    throw new Exception("Header template expected but not found");
                }
                children.Add(template);
                Query.UploadTemplates.Clear();
                Query.UploadTemplates.AddRange(children);
            }
            ShowLinesTemplateFields();
        }
        #endregion

        #region Static Functions
        public static IList<EntityField> GetUniqueFields(Entity entity)
        {
            // Returns the entity's declared unique fields. When there are none, it falls back to
            // every field named in any index, each only once. For example, indexes holding [Id]
            // and [Id, Code] yield Id and Code.
            var uniqueFields = entity.GetUniqueFields();
            if (!uniqueFields.Any())
            {
                uniqueFields = entity.Indexes.SelectMany(index => index.Value).Distinct().Select(name => entity.Fields[name]).ToList();
            }
            return uniqueFields;
        }
        #endregion

        public void ShowPopup(ShowDialogParameter parameter)
        {
            Callback.ShowPopup(parameter);
        }
        public IAtlasTaskPane GetTaskPane()
        {
            return Pane;
        }

        public void LoadSnippet(AtlasSnippet snippet)
        {
            // Only the snippet's first query is used. An upload query completes the flow through
            // OnCompleted and a batch through OnCompletedBatch; an empty snippet or any other
            // query type does nothing.
            var query = snippet.Queries.FirstOrDefault();
            if (query is UploadQuery uploadQuery)
            {
                Callback.OnCompleted(uploadQuery);
            }
            else if (query is BatchTask batch)
            {
                Callback.OnCompletedBatch(batch);
            }
        }

        public bool IsSnippetsSupported => true;

        private void OnTemplate1FieldsCompleted()
        {
            try
            {
                // Routes to the step that follows the header fields, according to the upload type.
                // Errors raised while building the next page are shown to the user instead of
                // propagating.
                switch (Query.UploadType)
                {
                    case UploadQueryType.Append:
                    case UploadQueryType.Update:
                        OnWizardCompleted();
                        break;
                    case UploadQueryType.FindReplace:
                        ShowTemplate1Filters();
                        break;
                    case UploadQueryType.Journal:
                        ShowLinesTable();
                        break;
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Upload wizard error", ex);
            }
        }

        private void OnLinesTemplateFieldsCompleted()
        {
            OnWizardCompleted();
        }

        private void OnWizardCompleted()
        {
            try
            {
                // Turns the accumulated Query into the final upload query. If the build fails, the
                // error is shown and the callback is not called.
                var query = new NewUploadQueryBuilder(Atlas).BuildQuery(Query);

                Callback.OnCompleted(query);
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to build query", e);
            }

        }

        /// <summary>
        /// These explicit implementations satisfy the filter selector's callback by forwarding to
        /// the public members.
        /// </summary>
        IAtlasController IFilterSelectorCallback.Atlas => Atlas;

        void IFilterSelectorCallback.ShowPopup(ShowDialogParameter parameter)
        {
            this.ShowPopup(parameter);
        }
    }

    /// <summary>
    /// Wizard page for a field step. It exposes its content as a field selector, or null when the
    /// content is something else.
    /// </summary>
    public class UploadFieldWizardItem : QueryWizardItem
    {
        public UploadFieldWizardItem(Wizard wizard) : base(wizard)
        {
        }

        public UploadFieldSelectorViewModel FieldSelector => Content as UploadFieldSelectorViewModel;
    }
}
