/*
 * Wraps one ExecutionStatus snapshot for binding by copying its state and elapsed time, and builds
 * upload statistics only when the status carries upload results. Setting State or IsRunning works
 * out the statistics' status and return value again. Setting State also raises a change for
 * StatusText, which is rebuilt from the error, warning and success messages on each read. The
 * constructor, HasMoreStatus and StatusText all read the status directly, so a null status throws.
 */
using System;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
    public class BatchStatusViewModel : ViewModelBase
    {
        public BatchStatusViewModel(ExecutionStatus statusModel)
        {
            StatusModel = statusModel;
            var uploadStatus = statusModel.UploadStatus;
            if (uploadStatus != null)
            {
                UploadStatistics = new UploadResultStatisticsViewModel();
                UploadStatistics.Update(uploadStatus.InsertedRecords, uploadStatus.UpdatedRecords, uploadStatus.DeletedRecords);
            }
            else
            {
                UploadStatistics = null;
            }
            // State is assigned after UploadStatistics so that its setter's call to
            // UpdateUploadStatisticsStatus finds the statistics object and seeds its status;
            // IsRunning is still false here, so a finished state is mapped at once.
            State = StatusModel.State;
            ElapsedTime = statusModel.ElapsedTime;
        }

        private TimeSpan _elapsedTime;

        public TimeSpan ElapsedTime
        {
            get { return _elapsedTime; }
            set { Set(() => ElapsedTime, ref _elapsedTime, value); }
        }

        public bool HasMoreStatus => StatusModel.WarningMessages.Any() || StatusModel.ErrorMessages.Any();

        private ExecutionState _state;

        public ExecutionState State
        {
            get { return _state; }
            set
            {
                Set(() => State, ref _state, value);
                UpdateUploadStatisticsStatus();
                RaisePropertyChanged(() => StatusText);
            }
        }

        private void UpdateUploadStatisticsStatus()
        {
            if (UploadStatistics != null)
            {
                // Running is kept while IsRunning is true, and also when not running but State is
                // neither Error nor Success; for example IsRunning false with State Error
                // gives Error.
                var status = RuntimeStatus.Running;
                if (!IsRunning)
                {
                    if (State == ExecutionState.Error)
                    {
                        status = RuntimeStatus.Error;
                    }
                    else if (State == ExecutionState.Success)
                    {
                        status = RuntimeStatus.Success;
                    }
                }
                if (StatusModel != null)
                {
                    // The success message is handed over on every update, even when it is empty or
                    // the run failed.
                    UploadStatistics.SetReturnValue(StatusModel.SuccessMessage);
                }
                UploadStatistics.Status = status;
            }
        }

        public ExecutionStatus StatusModel { get; set;  }

        public string StatusText
        {
            get
            {
                // Errors take precedence: with 2 errors, 1 warning and a success message the
                // result is "2 errors, 1 warnings" and the success message is dropped. With no
                // errors, warnings or success message the result is an empty string.
                StringBuilder text = new StringBuilder();
                if (StatusModel.ErrorMessages.Any())
                {
                    text.AppendFormat("{0} errors", StatusModel.ErrorMessages.Count);
                    if (StatusModel.WarningMessages.Any())
                    {
                        text.AppendFormat(", {0} warnings", StatusModel.WarningMessages.Count);
                    }
                }
                else if (!String.IsNullOrEmpty(StatusModel.SuccessMessage))
                {
                    text.AppendFormat("Success ({0})", StatusModel.SuccessMessage);
                    if (StatusModel.WarningMessages.Any())
                    {
                        text.AppendFormat(" with {0} warnings", StatusModel.WarningMessages.Count);
                    }
                }
                else if (StatusModel.WarningMessages.Any())
                {
                    text.AppendFormat("{0} warnings", StatusModel.WarningMessages.Count);
                }
                return text.ToString();
            }
        }

        private UploadResultStatisticsViewModel _uploadStatistics;

        public UploadResultStatisticsViewModel UploadStatistics
        {
            get { return _uploadStatistics; }
            set { Set(() => UploadStatistics, ref _uploadStatistics, value); }
        }

        private bool _isRunning;

        public bool IsRunning
        {
            get { return _isRunning; }
            // Only the statistics status is refreshed here; StatusText does not depend on
            // IsRunning.
            set { Set(() => IsRunning, ref _isRunning, value); UpdateUploadStatisticsStatus(); }
        }
    }
}
