/*
 * Opens an upload step's saved template in an upload inspector pushed onto the batch inspector's
 * navigation stack, then returns to the batch view. Inspect records the step and the view active
 * at that moment, loads the step's query into a new inspector view model and pushes it. The back
 * command and OnSaveAndReturn both pop back to the recorded view and reactivate it, but only
 * OnSaveAndReturn writes the edited query to the step, so Back discards edits. Inspect must run
 * before either return path, since both rely on the state it sets.
 */
using System;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector
{
    public class InspectBatchUploadTemplate : IUploadInspectorCallback
    {
        public InspectBatchUploadTemplate(IAtlasController atlas, BatchInspectorViewModel batchInspector, Action<ShowDialogParameter> showPopupCallback)
        {
            Atlas = atlas;
            BatchInspector = batchInspector;
            ShowPopupCallback = showPopupCallback;
            // Navigation is read once here, so the batch inspector's navigation must already exist
            // when this object is built.
            Navigation = BatchInspector.Navigation;
        }



        private Navigation Navigation { get; set; }

        /// <summary>
        /// The view that was active before Inspect pushed the upload inspector; both return paths
        /// pop back to it.
        /// </summary>
        private object LastNavigationContent { get; set; }

        public IAtlasController Atlas { get; set; }

        public void ShowPopup(ShowDialogParameter dialogParameter)
        {
            ShowPopupCallback(dialogParameter);
        }

        public void OnSaveAndRun(UploadQuery uploadQuery)
        {

        }

        public void OnSaveAndReturn(UploadQuery uploadQuery)
        {
            // Replaces the step's query with the edited one before leaving, so the batch step
            // holds the saved changes.
            InspectedStatement.Common.UploadQuery = uploadQuery;

            Navigation.PopUntilContent(LastNavigationContent);
            Navigation.SetActive(LastNavigationContent, true);
        }

        private BatchInspectorViewModel BatchInspector { get; set; }

        public Action<ShowDialogParameter> ShowPopupCallback { get; set; }
        private UploadStatementViewModel InspectedStatement { get; set; }

        public void Inspect(UploadStatementViewModel uploadStatement)
        {
            UploadQuery uploadQuery = uploadStatement.Common.UploadQuery;

            InspectedStatement = uploadStatement;
            // Prepare the view model, then push it on the Navigation
            UploadInspectorViewModel viewModel = new UploadInspectorViewModel(this)
            {
                CanSaveAndReturn = true,
                CanSaveAndRun = false,
                SaveAndReturnLabel = AtlasLabel.Instance.Save
            };

            NewUploadQuery query = new NewUploadQueryLoader(this.Atlas).Load(uploadQuery);
            viewModel.LoadQuery(query);
            viewModel.BackCommand = new RelayCommand(() =>
            {

                Navigation.PopUntilContent(LastNavigationContent);
                Navigation.SetActive(LastNavigationContent, true);
            });

            // Recorded before the push; afterwards Active would be the new inspector, and both
            // return paths would target the inspector itself.
            LastNavigationContent = Navigation.Active;
            Navigation.Push(viewModel);
            Navigation.SetActive(viewModel, true);

        }
    }
}
