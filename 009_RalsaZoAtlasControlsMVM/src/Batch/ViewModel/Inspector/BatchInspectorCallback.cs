/*
 * Adapts three host-supplied delegates to IBatchInspectorCallback and carries the controller, task
 * and navigation alongside them. Each interface method only forwards its argument to the matching
 * delegate captured in the constructor. The delegates are never checked for null, so a null
 * delegate fails with NullReferenceException only when its method is called.
 */
using System;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector
{
    public class BatchInspectorCallback : IBatchInspectorCallback
    {
        private readonly Action<BatchTask> _saveAndRun;
        private readonly Action<BatchTask> _saveAndReturn;
        private readonly Action<ShowDialogParameter> _showPopup;
        public BatchInspectorCallback(IAtlasController atlas, BatchTask batchTask, Navigation navigation, Action<BatchTask> saveAndRunCallback,
            Action<BatchTask> saveAndReturnCallback,
            Action<ShowDialogParameter> showPopup
        )
        {
            Atlas = atlas;
            BatchTask = batchTask;
            Navigation = navigation;
            _saveAndRun = saveAndRunCallback;
            _saveAndReturn = saveAndReturnCallback;
            _showPopup = showPopup;
        }

        public IAtlasController Atlas { get; private set; }
        public BatchTask BatchTask { get; private set; }
        public Navigation Navigation { get; private set; }

        /// <summary>
        /// The task given as the argument is forwarded, not the BatchTask property, so a caller may
        /// pass a task other than the stored one.
        /// </summary>
        public void SaveAndRun(BatchTask batchTask)
        {
            _saveAndRun(batchTask);
        }

        public void SaveAndReturn(BatchTask batchTask)
        {
            _saveAndReturn(batchTask);
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            _showPopup(parameter);
        }
    }
}
