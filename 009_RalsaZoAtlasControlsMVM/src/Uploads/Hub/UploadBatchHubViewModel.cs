/*
 * Backs the hub screen for either upload templates or batch tasks, chosen once by the isBatch
 * flag. That flag decides the titles, which panel is visible, the snippet key used for pasting and
 * which wizard New opens. Update rebuilds both item lists from the controller, and every change
 * made here (delete, rename, paste) ends by calling Update again so the lists mirror the document.
 * Each item calls back through IUploadHubItemCallback into Inspect, Runtime, Delete, Rename,
 * PreviewTemplate and CopySnippet, which dispatch on the item's runtime type to the batch or
 * upload handler. Inspectors, runtimes and wizards open through the injected callback, while
 * messages and errors go through the controller's view.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Hub
{
    public class UploadBatchHubViewModel : ViewModelBase, IUpdateListener, IHelpSource, IUploadHubItemCallback
    {
        /// <summary>
        /// Update always fills both lists whatever IsBatch is; IsBatch only changes the visibility
        /// properties below, not what is loaded.
        /// </summary>
        public ObservableCollection<BatchTaskHubItemViewModel> Batches { get; } = new ObservableCollection<BatchTaskHubItemViewModel>();

        public ObservableCollection2<UploadHubItemViewModel> UploadQueries { get; } = new ObservableCollection2<UploadHubItemViewModel>();

        /// <summary>
        /// Backing field for SelectedTemplate; it may hold an item from either list.
        /// </summary>
        UploadHubItemViewModelBase _selectedTemplate;
        /// <summary>
        /// Reentrancy flag for Rename, set only for the duration of one rename.
        /// </summary>
        bool _isRenaming = false;

        /// <summary>
        /// atlas and callback may be null, as Sample passes them; then Help stays unset and Update
        /// loads nothing.
        /// </summary>
        public UploadBatchHubViewModel(IAtlasController atlas, IUploadBatchHubCallback callback, bool isBatch)
        {
            Atlas = atlas;
            Callback = callback;
            IsBatch = isBatch;

            // One preview model and one popup are created here and reused for every preview; each
            // preview reloads the content and reopens the same popup.
            Preview = new SnippetPreviewViewModel(Atlas);
            PreviewPopup = new PopupViewModel();
            PreviewPopup.Content = Preview;

            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Upload.Hub);
            }
        }

        bool IsBatch { get; }

        /// <summary>
        /// Title, button text and the two visibility properties depend only on IsBatch, which is
        /// fixed at construction.
        /// </summary>
        public string Title => IsBatch ? AtlasLabel.Instance.Batch : AtlasLabel.Instance.Upload;
        public string AddNewButtonTitle => IsBatch ? "Add New Batch" : "Add New Upload";
        public Visibility BatchHubVisibility => IsBatch ? Visibility.Visible : Visibility.Collapsed;
        public Visibility UploadHubVisibility => IsBatch ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Clears and reloads both lists from the controller, each sorted by title, skipping null
        /// batch tasks. With no controller the lists are left empty. The selection is reset to null
        /// because the previous item objects are discarded by the reload.
        /// </summary>
        public void Update()
        {
            Batches.Clear();
            UploadQueries.Clear();
            if (Atlas != null)
            {
                Batches.AddRange(Atlas.GetBatchTasks().Where(batchItem => batchItem != null).Select(
                    (batchItem) =>
                    {
                        return new BatchTaskHubItemViewModel(this, batchItem.Title, batchItem);
                    }).OrderBy(batch => batch.Title));

                var uploads = Atlas.GetUploadQueries().Select(
                    (template) =>
                    {
                        // Maps the stored query type onto the hub's display type: a journal header or
                        // line becomes Journal, and any type not listed falls back to Append.
                        UploadQueryType queryType;
                        switch (template.QueryType)
                        {
                            case QueryType.Insert:
                                queryType = UploadQueryType.Append;
                                break;
                            case QueryType.Update:
                                queryType = UploadQueryType.Update;
                                break;
                            case QueryType.Replace:
                                queryType = UploadQueryType.FindReplace;
                                break;
                            case QueryType.JournalHeader:
                            case QueryType.JournalLine:
                                queryType = UploadQueryType.Journal;
                                break;
                            default:
                                queryType = UploadQueryType.Append;
                                break;
                        }

                        return new UploadHubItemViewModel(
                                this,
                                template.Title,
                                template,
                                queryType);
                    }).OrderBy(template => template.Title);
                UploadQueries.AddRange(uploads);

                SelectedTemplate = null;
            }
        }

        /// <summary>
        /// The setter keeps IsSelected in step with the selection: the old item is cleared before
        /// the field changes and the new one is flagged after, so switching from A to B leaves A
        /// false and B true. Setting null only clears the old item.
        /// </summary>
        public UploadHubItemViewModelBase SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                if (SelectedTemplate != null)
                {
                    SelectedTemplate.IsSelected = false;
                }
                Set(() => SelectedTemplate, ref _selectedTemplate, value);
                if (SelectedTemplate != null)
                {
                    SelectedTemplate.IsSelected = true;
                }
            }
        }

        IAtlasController Atlas { get; set; }

        IUploadBatchHubCallback Callback { get; set; }

        /// <summary>
        /// Design-time instance with no controller or callback, holding five batches named Batch1
        /// to Batch5 and five uploads named Upload 1 to Upload 5.
        /// </summary>
        public static UploadBatchHubViewModel Sample
        {
            get
            {
                try
                {
                    var vm = new UploadBatchHubViewModel(null, null, false);
                    for (var i = 0; i < 5; i++)
                    {
                        vm.Batches.Add(BatchTaskHubItemViewModel.CreateSample("Batch" + (i + 1)));
                        vm.UploadQueries.Add(UploadHubItemViewModel.CreateSample("Upload " + (i + 1)));
                    }

                    return vm;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// A new command object is built on every read. It can run only while CanDesignUpload
        /// holds, opens the batch or upload wizard according to IsBatch, and reports failures
        /// instead of throwing them.
        /// </summary>
        public RelayCommand NewCommand => new RelayCommand(
            () =>
            {
                try
                {
                    if(IsBatch)
                    {
                        Callback.ShowNewBatchWizard();
                    }
                    else
                    {
                        Callback.ShowNewUploadWizard();
                    }                   
                }
                catch (Exception ex)
                {
                    Atlas.View.ShowErrorMessage("Unexpected error when creating a new upload", ex);
                }
            },
            () => CanDesignUpload);

        /// <summary>
        /// False when there is no controller or no state, so a null Atlas disables New and Paste
        /// and hides the design buttons.
        /// </summary>
        public bool CanDesignUpload => Atlas?.State?.CanAddUpload == true;
        public Visibility DesignUploadVisibility => CanDesignUpload ? Visibility.Visible : Visibility.Collapsed;
        public Visibility UploadBatchButtonVisibility => CanDesignUpload ? Visibility.Visible : Visibility.Collapsed;

        public HelpViewModel Help { get; set; }

        public bool IsUploadLicensed => uploadBatchEnabled();

        /// <summary>
        /// Batch hubs count as licensed whenever a controller is present, while upload hubs follow
        /// the state's upload licence. Without a controller the result is false, so the unlicensed
        /// overlay shows for Sample.
        /// </summary>
        private bool uploadBatchEnabled()
        {
            bool enable = false;
            if (Atlas != null)
            {
                enable = Atlas.State.IsUploadLicensed || IsBatch;
            }
            return enable;
        }

        public Visibility UnlicensedOverlayVisibility => IsUploadLicensed ? Visibility.Collapsed : Visibility.Visible;

            /// <summary>
            /// Inspect, Runtime and Delete dispatch on the item's runtime type; null or an item of
            /// neither type is ignored without a message.
            /// </summary>
            public void Inspect(UploadHubItemViewModelBase item)
        {
            if (item is BatchTaskHubItemViewModel)
            {
                OnShowBatchInspector((BatchTaskHubItemViewModel)item);
            }
            else if (item is UploadHubItemViewModel)
            {
                OnShowTemplateInspector((UploadHubItemViewModel)item);
            }
        }

        public void Runtime(UploadHubItemViewModelBase item)
        {
            if (item is BatchTaskHubItemViewModel)
            {
                OnShowBatchRuntime((BatchTaskHubItemViewModel)item);
            }
            else if (item is UploadHubItemViewModel)
            {
                OnShowTemplateRuntime((UploadHubItemViewModel)item);
            }
        }

        public void Delete(UploadHubItemViewModelBase item)
        {
            if (item is BatchTaskHubItemViewModel)
            {
                OnDeleteBatch((BatchTaskHubItemViewModel)item);
            }
            else if (item is UploadHubItemViewModel)
            {
                OnDeleteTemplate((UploadHubItemViewModel)item);
            }
        }

        /// <summary>
        /// A call arriving while a rename is still in progress returns without acting. The flag is
        /// cleared in finally, so a failed rename, whose error is shown to the user, doesn't block
        /// later ones.
        /// </summary>
        public void Rename(UploadHubItemViewModelBase item, string newTitle)
        {
            if (!_isRenaming)
            {
                try
                {
                    _isRenaming = true;
                    if (item is BatchTaskHubItemViewModel)
                    {
                        OnRenameBatch((BatchTaskHubItemViewModel)item, newTitle);
                    }
                    else if (item is UploadHubItemViewModel)
                    {
                        OnRenameTemplate((UploadHubItemViewModel)item, newTitle);
                    }
                }
                catch (Exception ex)
                {
                    Atlas.View.ShowErrorMessage("Failed to rename", ex);
                }
                finally
                {
                    _isRenaming = false;
                }
            }
        }

        SnippetPreviewViewModel Preview { get; set; }
        public PopupViewModel PreviewPopup { get; set; }

        /// <summary>
        /// Unlike Inspect, this reports a null item or an unknown item type to the user as an
        /// error.
        /// </summary>
        public void PreviewTemplate(UploadHubItemViewModelBase item)
        {
            if (item != null)
            {
                var batchItem = item as BatchTaskHubItemViewModel;
                var uploadItem = item as UploadHubItemViewModel;
                if (batchItem != null)
                {
                    PreviewBatchItem(batchItem);
                }
                else if (uploadItem != null)
                {
                    PreviewUploadItem(uploadItem);
                }
                else
                {
                    Atlas.ShowErrorMessage("Failed to preview template\r\nReason: Unknown type " + item.GetType().Name);
                }
               
            }
            else
            {
                Atlas.ShowErrorMessage("Failed to preview template\r\nReason: Nothing selected");
            }
        }

        private void PreviewBatchItem(BatchTaskHubItemViewModel batchItem)
        {
            if (batchItem != null)
            {
                Preview.LoadBatchTask(batchItem.BatchTask);
                PreviewPopup.IsOpen = true;
            }
        }

        private void PreviewUploadItem(UploadHubItemViewModel uploadItem)
        {
            if (uploadItem != null)
            {
                // Marks the item selected directly, without changing SelectedTemplate.
                uploadItem.IsSelected = true;
                Preview.LoadUploadQuery(uploadItem.Query);
                PreviewPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Reads the temp snippet stored under the key for this hub's kind, so an upload hub pastes
        /// only what was copied from an upload and a batch hub only what was copied from a batch
        /// (see CopySnippet). After import the lists are reloaded, and the first imported query is
        /// located by title and selected; if no title matches, the selection stays null.
        /// </summary>
        public RelayCommand PasteSnippetCommand => new RelayCommand(
            () =>
            {
                try
                {
                    var key = IsBatch ? AtlasIO.TempSnippetBatchKey : AtlasIO.TempSnippetUploadKey;
                    var snippet = Atlas.IO.GetTempSnippet(key);
                    if (snippet == null)
                    {
                        Atlas.View.ShowInfoMessage("No snippets found");
                    }
                    else
                    {
                        // A null import result means nothing is refreshed or selected.
                        var query = Atlas.ImportSnippet(snippet);
                        if (query != null)
                        {
                            Update();
                            var import = query.Queries.FirstOrDefault();
                            if (import is UploadQuery)
                            {
                                var title = ((UploadQuery)import).Title;
                                SelectedTemplate = UploadQueries.FirstOrDefault(item => item.Title.Equals(title));
                            }
                            else if (import is BatchTask)
                            {
                                var title = ((BatchTask)import).Title;
                                SelectedTemplate = Batches.FirstOrDefault(item => item.Title.Equals(title));
                            }

                            if (SelectedTemplate != null)
                            {
                                SelectedTemplate.IsSelected = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Atlas.View.ShowErrorMessage("Unexpected exception when attempting to paste snippet", ex);
                }
            },
            () =>
            {
                // Enabled only when design is allowed and the stored snippet holds at least one
                // upload query or batch task; any exception while reading the snippet simply
                // disables the command.
                try
                {
                    if (!CanDesignUpload)
                    {
                        return false;
                    }
                    var key = IsBatch ? AtlasIO.TempSnippetBatchKey : AtlasIO.TempSnippetUploadKey;
                    var snippet = Atlas.IO.GetTempSnippet(key);
                    return (snippet != null) && snippet.Queries.Any(q => (q is UploadQuery) || (q is BatchTask));
                }
                catch
                {
                    return false;
                }
            });

        /// <summary>
        /// Wraps the query in a snippet and saves it under the given key; failures are reported,
        /// not thrown.
        /// </summary>
        void CopySnippet(IQuery query, string snippetKey)
        {
            try
            {
                var snippet = AtlasSnippet.Create(query);
                Atlas.IO.SaveTempSnippet(snippetKey, snippet);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to copy snippet", ex);
            }
        }

        /// <summary>
        /// Chooses the key from the item's type, uploads under the upload key and batches under the
        /// batch key, which matches what PasteSnippetCommand reads on each kind of hub.
        /// </summary>
        public void CopySnippet(UploadHubItemViewModelBase item)
        {
            if (item != null)
            {
                var uploadQuery = item as UploadHubItemViewModel;
                if (uploadQuery != null)
                {
                    CopySnippet(uploadQuery.Query, AtlasIO.TempSnippetUploadKey);
                }
                else
                {
                    var batchTask = item as BatchTaskHubItemViewModel;
                    if (batchTask != null)
                    {
                        CopySnippet(batchTask.BatchTask, AtlasIO.TempSnippetBatchKey);
                    }
                    else
                    {
                        Atlas.ShowErrorMessage("Failed to copy to snippet\r\nReason: Unknown type " + item.GetType().Name);
                    }
                }
            }
            else
            {
                Atlas.ShowErrorMessage("Failed to copy to snippet\r\nReason: Nothing selected");
            }
        }

        /// <summary>
        /// Deletes only after the user answers Yes and then reloads the lists; answering No leaves
        /// the document untouched. OnDeleteTemplate follows the same pattern.
        /// </summary>
        void OnDeleteBatch(BatchTaskHubItemViewModel batch)
        {
            if (Atlas.View.ShowMessage(
                "Are you sure you want to delete the batch from the document?",
                "Confirm delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Atlas.DeleteBatchTask(batch.BatchTask);
                Update();
            }
        }

        void OnDeleteTemplate(UploadHubItemViewModel query)
        {
            if (Atlas.View.ShowMessage(
                "Are you sure you want to delete the upload queryVm from the document?",
                "Confirm delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Atlas.DeleteUploadQuery(query.Query);
                Update();
            }
        }

        /// <summary>
        /// Title clashes are checked among the document's upload queries, and replacing an existing
        /// one needs confirmation; answering No cancels the rename. The check also matches the
        /// item's own current title, so renaming to the same title asks too. The template is
        /// removed before its title changes, inserted again under the new title, and then the lists
        /// are reloaded.
        /// </summary>
        private void OnRenameTemplate(UploadHubItemViewModel item, string newTitle)
        {
            bool replacing = Atlas.AtlasAddIn.DocumentQueryManager.GetUploadQueries().Any(template => template.Title.Equals(newTitle));
            bool rename = true;
            if (replacing)
            {
                rename = Atlas.View.ShowMessage(
                    $"Another template with the title '{newTitle}' already exists. Do you wish to replace it?",
                    "Replace existing",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes;
            }
            if (rename)
            {
                var query = item.Query;
                Atlas.DeleteUploadQuery(query);
                query.Title = newTitle;
                Atlas.InsertUploadQuery(query);
                Update();
            }
        }

        /// <summary>
        /// Same flow as OnRenameTemplate, applied to batch tasks through DeleteBatchTask and
        /// SaveBatchTask.
        /// </summary>
        private void OnRenameBatch(BatchTaskHubItemViewModel item, string newTitle)
        {
            bool replacing = Atlas.AtlasAddIn.DocumentQueryManager.GetBatchTasks().Any(batch => batch.Title.Equals(newTitle));
            bool rename = true;
            if (replacing)
            {
                rename = Atlas.View.ShowMessage(
                    $"Another batch with the title '{newTitle}' already exists. Do you wish to replace it?",
                    "Replace existing",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes;
            }
            if (rename)
            {
                var batch = item.BatchTask;
                Atlas.DeleteBatchTask(batch);
                batch.Title = newTitle;
                Atlas.SaveBatchTask(batch);
                Update();
            }
        }

        /// <summary>
        /// The four Show handlers pass the underlying model to the callback and show any
        /// exception's message as an error instead of letting it escape to the calling item.
        /// </summary>
        void OnShowBatchInspector(BatchTaskHubItemViewModel batch)
        {
            try
            {
                Callback.ShowBatchInspector(batch.BatchTask);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(ex.Message, ex);
            }
        }
            
        void OnShowBatchRuntime(BatchTaskHubItemViewModel batch)
        {
            try
            {
                Callback.ShowBatchRuntime(batch.BatchTask);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(ex.Message, ex);
            }
        }

        void OnShowTemplateInspector(UploadHubItemViewModel uploadQuery)
        {
            try
            {
                Callback.ShowUploadInspector(uploadQuery.Query);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(ex.Message, ex);
            }
        }

        void OnShowTemplateRuntime(UploadHubItemViewModel uploadQuery)
        {
            try
            {
                Callback.ShowUploadRuntime(uploadQuery.Query);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage(ex.Message, ex);
            }
        }
    }
}
