/*
 * Drives the upload and batch screens in the task pane through one Navigation stack whose first
 * page is the hub once ShowHub has run. It implements the callbacks of the hub, wizard, inspector,
 * runtime, result and snippet screens, so each screen reports back here and this class decides
 * which page comes next. Every page is shown in the same order: clear forward history, push the
 * page, then make it active. Run pages first pop back to the hub so they sit directly above it.
 * Uploads open only after their data connections check out, and batches are saved through the
 * controller before they run or the user returns.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.Uploads.Hub;
using RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors;
using RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard;
using RalsaZo.Atlas.Controls.MVM.Uploads.Result;
using RalsaZo.Atlas.Controls.MVM.Uploads.Runtime;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using UploadTask = System.Threading.Tasks.Task;

namespace RalsaZo.Atlas.Controls.MVM.Uploads
{
    public class UploadBatchManager : 
        IUploadBatchHubCallback, 
        IUploadRuntimeCallback, 
        IUploadResultCallback, 
        IUploadInspectorCallback, 
        IUploadBatchWizardCallback,
        ISnippetsLibraryManagerCallback
    {
        public UploadBatchManager(IAtlasController atlas, AtlasTaskPane pane)
        {
            Atlas = atlas;
            Pane = pane;
            // ShowHub pushes this stack into the pane's navigation. Until then the stack has no
            // pages, and Pages.First() would throw.
            Navigation = new Navigation();
        }

        public Navigation Navigation { get; set; }

        /// <summary>
        /// The new query is stored before returning to the hub, and the inspector is then pushed
        /// above the hub rather than above the wizard pages.
        /// </summary>
        void IUploadBatchWizardCallback.OnCompleted(UploadQuery query)
        {
            Atlas.InsertUploadQuery(query);
            Navigation.PopUntilContent(Navigation.Pages.First());
            ShowUploadInspector(query);
        }

        public IAtlasController Atlas { get; set; }
        AtlasTaskPane Pane { get; set; }

        public void ShowUploadHub() => ShowHub(false);

        public void ShowBatchHub() => ShowHub(true);

        /// <summary>
        /// Resets both stacks so the hub is the only page and Pages.First() refers to it; showBatch
        /// is handed to the hub.
        /// </summary>
        void ShowHub(bool showBatch)
        {
            Pane.Navigation.Clear();
            Pane.Navigation.PushActive(Navigation, false);

            Pane.GetTaskPane().Visible = true;

            Navigation.Clear();
            var uploadBatchHubViewModel = new UploadBatchHubViewModel(Atlas, this, showBatch);
            Navigation.Push(uploadBatchHubViewModel);
            Navigation.SetActive(uploadBatchHubViewModel, true);
        }

        public void ShowBatchInspector(BatchTask batchTask)
        {
            // An existing batch finishes through OnInspectBatchCompleted, which saves and runs it,
            // while CreateNewBatch wires OnSaveAndRunBatch instead.
            var callback = new BatchInspectorCallback(Atlas, batchTask, Navigation, OnInspectBatchCompleted, OnSaveBatchAndReturn, ShowPopup);
            var batchViewModel = new BatchInspectorViewModel(callback) {
                IsInspectorMode = true,
                BackCommand = Navigation.BackCommand,
            };
            Navigation.ClearForwardHistory();
            Navigation.Push(batchViewModel);
            Navigation.SetActive(batchViewModel, true);
        }

        public void ShowBatchRuntime(BatchTask batchTask)
        {
            var runtimeViewModel = new BatchRuntimeViewModel(Atlas, batchTask, ShowPopup);
            runtimeViewModel.BackCommand = Navigation.BackCommand;
            runtimeViewModel.InspectBatchTaskCallback = ShowBatchInspector;
            // Pops everything above the hub, so the run page replaces any inspector that was open.
            Navigation.PopUntilContent(Navigation.Pages.First());
            Navigation.ClearForwardHistory();
            Navigation.Push(runtimeViewModel);
            Navigation.SetActive(runtimeViewModel, true);
        }

        public void ShowUploadInspector(UploadQuery upload)
        {
            // The page is built only inside the callback, after the upload's connections have been
            // checked. On failure the current page stays and an error is shown.
            VerifyConnectionViewModel.VerifyConnection(new IQuery[] { upload }, (bool isConnectionValid) => {
                if (isConnectionValid)
                {
                    // The inspector gets the query produced by the loader, not the query object
                    // that was passed in.
                    var query = new NewUploadQueryLoader(Atlas).Load(upload);
                    
                    var inspectorViewModel = new UploadInspectorViewModel(this) {
                        BackCommand = Navigation.BackCommand,
                    };
                    inspectorViewModel.LoadQuery(query);
                    
                    Navigation.ClearForwardHistory();
                    Navigation.Push(inspectorViewModel);
                    Navigation.SetActive(inspectorViewModel, true);
                }
                else
                    Atlas.ShowErrorMessage("The upload contains invalid data connections.");
            }, Atlas);
        }

        public void ShowUploadRuntime(UploadQuery upload)
        {
            VerifyConnectionViewModel.VerifyConnection(new IQuery[] { upload }, (bool isConnectionValid) => {
                if (isConnectionValid)
                {
                    var query = new NewUploadQueryLoader(Atlas).Load(upload);

                    var runtimeViewModel = new UploadRuntimeViewModel(this) {
                        BackCommand = Navigation.BackCommand,
                    };
                    runtimeViewModel.Load(query);
                    Navigation.PopUntilContent(Navigation.Pages.First());
                    Navigation.ClearForwardHistory();
                    Navigation.Push(runtimeViewModel);
                    Navigation.SetActive(runtimeViewModel, true);
                }
                else
                    Atlas.ShowErrorMessage("The upload contains invalid data connections.");
            }, Atlas);
        }
        public void ShowNewUploadWizard() => CreateNewWizard().ShowNewUpload();
        public void ShowNewBatchWizard() => CreateNewWizard().ShowNewBatch();

        UploadBatchWizard CreateNewWizard() => new UploadBatchWizard(Atlas, this, Pane.GetTaskPane());

        /// <summary>
        /// The result page is made active before the await, so it is on screen while the upload
        /// runs; any exception from the run reaches the caller through the returned task.
        /// </summary>
        async UploadTask IUploadRuntimeCallback.RunUploadAsync(UploadQuery uploadQuery)
        {
            var resultViewModel = new UploadResultViewModel(Atlas, this);
            resultViewModel.BackCommand = Navigation.BackCommand;
            Navigation.ClearForwardHistory();
            Navigation.Push(resultViewModel);
            Navigation.SetActive(resultViewModel, true);

            await resultViewModel.RunUploadAsync(uploadQuery);
        }

        void IUploadInspectorCallback.OnSaveAndRun(UploadQuery query)
        {
            // Saves the query first, then opens the run page for it.
            Atlas.InsertUploadQuery(query);
            ShowUploadRuntime(query);
        }

        void IUploadInspectorCallback.OnSaveAndReturn(UploadQuery query)
        {
            GoBackToHub();
        }

        /// <summary>
        /// Binds the popup to this task pane before the controller shows it.
        /// </summary>
        public void ShowPopup(ShowDialogParameter parameter)
        {
            parameter.SetTaskPane(Pane.GetTaskPane());
            Atlas.View.ShowPopup(parameter);
        }

        public void OnCompletedBatch(BatchTask batchTask) => ShowBatchInspector(batchTask);

        /// <summary>
        /// A new batch starts with only its title, and its inspector opens with IsInspectorMode
        /// false.
        /// </summary>
        public void CreateNewBatch(string title)
        {
            BatchTask newBatch = new BatchTask();
            newBatch.Title = title;

            var callback = new BatchInspectorCallback(Atlas, newBatch, Navigation, OnSaveAndRunBatch, OnSaveBatchAndReturn, ShowPopup);
            var batchViewModel = new BatchInspectorViewModel(callback) { 
                IsInspectorMode = false,
            };
            batchViewModel.BackCommand = Navigation.BackCommand;
            Navigation.ClearForwardHistory();
            Navigation.Push(batchViewModel);
            Navigation.SetActive(batchViewModel, true);
        }

        private void OnSaveBatchAndReturn(BatchTask batch)
        {
            this.Atlas.SaveBatchTask(batch);
            GoBackToHub();
        }

        /// <summary>
        /// Leaves the hub as the only page and makes it active again.
        /// </summary>
        private void GoBackToHub()
        {
            Navigation.PopUntilContent(Navigation.Pages.First());
            Navigation.ClearForwardHistory();
            Navigation.SetActive(Navigation.Pages.First(), true);
        }

        /// <summary>
        /// Saves the batch, then rebuilds the hub in batch mode, which clears every page above it.
        /// </summary>
        private void OnSaveAndRunBatch(BatchTask batchTask)
        {
            Atlas.SaveBatchTask(batchTask);
            this.ShowBatchHub();
        }

        /// <summary>
        /// Saves the inspected batch, then opens its run page directly above the hub.
        /// </summary>
        private void OnInspectBatchCompleted(BatchTask batchTask)
        {
            Atlas.SaveBatchTask(batchTask);
            ShowBatchRuntime(batchTask);
        }

    }
}
