/*
 * Drives the properties pane for editing one upload query. LoadQuery hands the query to the field
 * and filter sub-inspectors. EditField opens one shared modal properties dialog holding an editor
 * built for the chosen field or filter node. The commands first turn the edited query into an
 * UploadQuery through BuildQuery, then preview, save, run or package it as a snippet. All popups
 * and results go out through the IUploadInspectorCallback, which also supplies Atlas, and every
 * command that builds the query uses CanBuildUploadQuery as its enable check.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard;
using RalsaZo.Atlas.Controls.MVM.Uploads.Preview;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager;
using RalsaZo.Atlas.Controls.MVM.FieldEditors;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors
{
    public class UploadInspectorViewModel : ViewModelBase, ISnippetsLibraryManagerCallback, IInspectorEditField, IHelpSource, IUploadFieldInspectorCallback
    {
        #region Fields
        private string _title;
        private readonly Navigation _addMoreNavigation = new Navigation();
        /// <summary>
        /// Field or filter node that EditField last marked as editing. It is kept so its flag can
        /// be cleared when a node from another navigation is edited next.
        /// </summary>
        private IEditField _lastEditField = null;
        #endregion Fields

        #region Properties
        public NewUploadQuery UploadQuery { get; set; }
        public string Title { get { return _title; } set { Set(() => Title, ref _title, value); } }
        /// <summary>
        /// Receives popups and save or run results, and supplies Atlas; it is null only for the
        /// design-time Sample.
        /// </summary>
        private IUploadInspectorCallback Callback { get; set; }
        #endregion

        /// <summary>
        /// Used only for displaying in xaml preview.
        /// </summary>
        public static UploadInspectorViewModel Sample
        {
            get
            {
                try
                {
                    // A null callback leaves Atlas null, so the constructor skips creating Help.
                    var viewModel = new UploadInspectorViewModel(null)
                    {
                        Title = "Update AX Credit Limit",
                        BackCommand = new RelayCommand(delegate { }),
                        Fields = UploadFieldInspectorViewModel.SampleTable
                    };
                    return viewModel;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public UploadInspectorViewModel(IUploadInspectorCallback callback)
        {
            // Callback must be assigned first because Atlas, passed to the sub-inspectors and the
            // editor below, is read through it.
            Callback = callback;
            this.Fields = new UploadFieldInspectorViewModel(Atlas, this);
            this.Filters = new UploadFilterInspectorViewModel(Atlas, this);

            SaveAndRunLabel = "Run";
            SaveAndReturnLabel = "Save";
            // The hide and unhide lambdas read FieldPropertiesDialogParameter only when they run,
            // so the dialog can still be created after the editor.
            this.FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas)
            {
                BrowseFieldTableAction = Fields.OnBrowseFieldTable,
                HideAction = () => this.FieldPropertiesDialogParameter.Hide(),
                UnhideAction = () => this.FieldPropertiesDialogParameter.Unhide()
            };
            // This one navigation and pane-modal dialog are reused by every EditField call rather
            // than made per field.
            FieldPropertiesNavigation = new Navigation();
            FieldPropertiesNavigation.SetActive(this.FieldPropertiesEditor, true);
            FieldPropertiesDialogParameter = ShowDialogParameter.CreatePaneModal(FieldPropertiesNavigation);
            CanSaveAndRun = true;
            CanSaveAndReturn = true;
            var atlas = Callback?.Atlas;
            if (atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(atlas, HelpFeatureCodes.Upload.Inspector);
            }
        }

        public RelayCommand BackCommand { get; set; }
        public Navigation AddMoreNavigation { get { return _addMoreNavigation; } }
        public bool EnableFilterPane { get; set; }

        /// <summary>
        /// Both sub-inspectors are handed the same query instance that BuildQuery later reads.
        /// </summary>
        public void LoadQuery(NewUploadQuery query)
        {
            this.UploadQuery = query;
            Fields.LoadQuery(query);
            Filters.LoadQuery(query);
            if (UploadQuery != null)
            {
                Title = UploadQuery.Title;
            }
            // Append queries disable the filter pane, while Update and every other type enable it.
            if (query.UploadType == UploadQueryType.Append)
            {
                EnableFilterPane = false;
            }
            else
            {
                EnableFilterPane = true;
            }
        }
        public UploadFieldInspectorViewModel Fields { get; set; }
        public UploadFilterInspectorViewModel Filters { get; set; }

        /// <summary>
        /// Marks only the chosen node as editing, after clearing the previous node from any
        /// navigation and every node in the given navigation. It then builds an editor matching the
        /// node type and installs it in FieldPropertiesEditor. Finally it opens the properties
        /// dialog, or, if the dialog is already open, lets that dialog show the new editor.
        /// </summary>
        public void EditField(InspectorEditFieldParameter parameter)
        {
            IEditField field = parameter.Field;
            InspectorEditFieldsNavigation editFields = parameter.Navigation;

            if (_lastEditField != null)
            {
                _lastEditField.IsEditing = false;
            }
            _lastEditField = field;
            foreach (IEditField fieldVm in editFields.GetEditFields())
            {
                fieldVm.IsEditing = false;
            }
            field.IsEditing = true;
            // An upload field's editor needs the template that owns it. The first template whose
            // UploadFields contains the node's Info is used, and finding none throws instead of
            // building an editor without a template.
            if (field is UploadFieldNode)
            {
                var fieldNode = (UploadFieldNode)field;
                //find field's parent dataset
                UploadQueryTemplate itemTemplate = UploadQuery.UploadTemplates.FirstOrDefault((UploadQueryTemplate item) =>
                {
                    return item.UploadFields.Contains(fieldNode.Info);
                });
                if (itemTemplate == null)
                {
                    throw new NullReferenceException("Editing upload fieldVm fail. Unable to find the fieldVm's template");
                }
                var nodeEditor = (new FieldEditorsBuilder(Atlas).BuildForUploadInspectorField(
                                    UploadQuery,
                                    itemTemplate,
                                    fieldNode.Info,
                                    this.FieldPropertiesEditor.OnPick,
                                    ShowPopup,
                                    this.FieldPropertiesNavigation));

                FieldPropertiesEditor.SetActiveEditor(nodeEditor, true);
                FieldPropertiesEditor.Navigation = editFields;
            }
            else if (field is FilterNode)
            {
                var filterNode = (FilterNode)field;
                // Filters are edited here without the option to split them.
                var createEditor = new EditFilterEditorBuilder(Atlas, FieldPropertiesEditor, null)
                {
                    CanSplitFilters = false
                };
                var nodeEditor = (new FieldEditorsBuilder(Atlas).BuildForUploadInspectorFilter(
                                    filterNode.Filter,
                                    createEditor));
                FieldPropertiesEditor.SetActiveEditor(nodeEditor, true);
                FieldPropertiesEditor.Navigation = editFields;
            }
            else
            {
                // Only UploadFieldNode and FilterNode are supported. Any other IEditField throws
                // before the dialog is touched, with its IsEditing already set to true.
                throw new Exception("Unsupported IEditField type: " + field.GetType());
            }

            // Closing the dialog clears this node's editing flag and detaches its editor from
            // FieldPropertiesEditor.
            FieldPropertiesDialogParameter.OnClose(() =>
            {
                field.IsEditing = false;
                FieldPropertiesEditor.SetActiveEditor(null, retainActiveTab: false);
            });

            if (FieldPropertiesEditor != null)
            {
                // Clearing the navigation and pushing the editor leaves it as the only entry,
                // whatever earlier editors pushed onto it.
                FieldPropertiesNavigation.Clear();
                FieldPropertiesNavigation.Push(FieldPropertiesEditor);
                FieldPropertiesNavigation.SetActive(FieldPropertiesEditor, true);
                // Only a closed dialog gets its title and is handed to the callback; an open one
                // stays as it is and shows the newly set editor.
                if (!FieldPropertiesDialogParameter.IsOpen)
                {
                    FieldPropertiesDialogParameter.SetTitle("Properties");
                    Callback.ShowPopup(FieldPropertiesDialogParameter);
                }
            }
        }

        private Navigation FieldPropertiesNavigation { get; set; }

        private FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }
        private ShowDialogParameter FieldPropertiesDialogParameter { get; set; }

        /// <summary>
        /// Each read of this property makes a new command. It resolves the built query through the
        /// upload logic, with false as the second argument, and shows the result in a separate
        /// window titled Preview. A null build result has already shown its own error, so nothing
        /// more happens.
        /// </summary>
        public RelayCommand PreviewCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    try
                    {
                        RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery tupleQ = BuildQuery();
                        if (tupleQ != null)
                        {

                            ResolveUploadResult visibleResult = this.Atlas.GetUploadLogic().ResolveUploadQuery(tupleQ, false);

                            var uploadPreviewVm = new UploadPreviewViewModel(tupleQ, visibleResult);

                            Callback.ShowPopup(ShowDialogParameter.CreateWindow(uploadPreviewVm).SetTitle("Preview"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when previewing results", ex);
                    }
                }, CanBuildUploadQuery);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the builder fails, after showing the error itself.
        /// Callers need only a null check, and their own catch blocks cover failures that happen
        /// after the build.
        /// </summary>
        public RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery BuildQuery()
        {
            RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery uploadQuery = null;
            try
            {
                uploadQuery = (new NewUploadQueryBuilder(Atlas)).BuildQuery(UploadQuery);
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Upload query cannot be built", e);
            }
            return uploadQuery;
        }

        /// <summary>
        /// Save inserts the built query through Atlas before telling the callback. Save and Run
        /// below only hands the query to the callback.
        /// </summary>
        public RelayCommand SaveAndReturnCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    try
                    {
                        RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery tupleQ = BuildQuery();
                        if (tupleQ != null)
                        {
                            this.Atlas.InsertUploadQuery(tupleQ);
                            this.Callback.OnSaveAndReturn(tupleQ);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Failed to build upload query", ex);
                    }
                }, CanBuildUploadQuery);
            }
        }

        /// <summary>
        /// Nothing calls InsertUploadQuery here; what happens to the built query is left to
        /// OnSaveAndRun.
        /// </summary>
        public RelayCommand SaveAndRunCommand
        {
            get
            {
                return new RelayCommand(() =>
                        {
                            try
                            {
                                RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery tupleQ = BuildQuery();
                                if (tupleQ != null)
                                {
                                    Callback.OnSaveAndRun(tupleQ);
                                }
                            }
                            catch (Exception ex)
                            {
                                this.Atlas.ShowErrorMessage("Failed to build upload query", ex);
                            }
                        }, CanBuildUploadQuery);
            }

        }
        /// <summary>
        /// The constructor sets both flags to true and the labels to Run and Save; none of the
        /// commands here reads them.
        /// </summary>
        public bool CanSaveAndReturn { get; set; }
        public bool CanSaveAndRun { get; set; }
        public string SaveAndRunLabel { get; set; }
        public string SaveAndReturnLabel { get; set; }

        /// <summary>
        /// Serves as the can-execute check of every command that builds the query. Any exception
        /// from the check disables the command instead of reaching the UI.
        /// </summary>
        private bool CanBuildUploadQuery()
        {
            try
            {
                return NewUploadQueryBuilder.CanBuildUploadQuery(Atlas, UploadQuery);
            }
            catch
            {
                return false;
            }
        }

        public RelayCommand ShowQueryPropertiesCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    // The query's title cannot be edited from this properties pane.
                    var viewModel = new UploadQueryPropertiesViewModel(Atlas, this.UploadQuery)
                    {
                        IsTitleEditable = false
                    };
                    Callback.ShowPopup(ShowDialogParameter.CreatePaneModal(viewModel).SetTitle("Properties"));
                });
            }
        }

        /// <summary>
        /// Wraps the built query as the only query of a new snippet. The snippets manager receives
        /// Callback.ShowPopup and opens its own save dialog, whereas sharing below shows the
        /// manager itself.
        /// </summary>
        public RelayCommand SaveSnippetCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    try
                    {
                        RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery tupleQ = BuildQuery();
                        if (tupleQ != null)
                        {
                            //build atlas snippet
                            AtlasSnippet atlasSnippet = new AtlasSnippet();
                            atlasSnippet.Queries.Add(tupleQ);
                            var snippetsManager = new SnippetsManagerViewModel(Atlas);
                            snippetsManager.ShowSave(tupleQ.Title, atlasSnippet, Callback.ShowPopup);

                        }
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Failed to save snippet", ex);
                    }
                }, CanBuildUploadQuery);
            }
        }

        /// <summary>
        /// Sharing prepares the manager with ShowShare and then shows it in a wide pane titled Save
        /// Snippet.
        /// </summary>
        public RelayCommand ShareSnippetCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    try
                    {
                        RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery tupleQ = BuildQuery();
                        if (tupleQ != null)
                        {
                            //build atlas snippet
                            var atlasSnippet = new AtlasSnippet();
                            atlasSnippet.Queries.Add(tupleQ);

                            var snippetsManager = new SnippetsManagerViewModel(Atlas);
                            snippetsManager.ShowShare(tupleQ.Title, atlasSnippet);
                            Callback.ShowPopup(ShowDialogParameter.CreateWidePaneModal(snippetsManager).SetTitle("Save Snippet"));
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Failed to save snippet", ex);
                    }
                }, CanBuildUploadQuery);
            }
        }
        public HelpViewModel Help { get; set; }

        /// <summary>
        /// Read through the callback on every access, so it is null whenever there is no callback.
        /// </summary>
        public IAtlasController Atlas
        {
            get
            {
                return Callback?.Atlas;
            }
        }

        /// <summary>
        /// Passed to the field editor builder so that editors open their popups through the
        /// inspector's callback.
        /// </summary>
        public void ShowPopup(ShowDialogParameter parameter)
        {
            this.Callback.ShowPopup(parameter);
        }
    }
}
