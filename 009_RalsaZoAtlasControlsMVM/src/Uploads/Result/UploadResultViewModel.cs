/*
 * Drives the upload result screen. RunUploadAsync runs an upload query through the controller's
 * upload logic and times it. It then fills the statistics view model, the status text and tooltip,
 * and the error and warning lists from the run's logs. The query and result of the last run are
 * kept, so that the error preview command can open an error log window through the callback.
 * Errors and warnings are shown together through one composite collection. The static sample
 * properties build filled instances with no controller or callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.CommonClient.WPF.Utils;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Common.Converters;
using RalsaZo.Atlas.Controls.MVM.Uploads.Logs;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Result
{
    public class UploadResultViewModel : ViewModelBase
    {
        private string _title;

        public UploadResultViewModel(IAtlasController atlas, IUploadResultCallback callback)
        {
            Atlas = atlas;
            Callback = callback;
            UploadResultStatistics = new UploadResultStatisticsViewModel();
            // The containers point at the same two collections that RunUploadAsync clears and
            // refills, so AllMessages follows their changes, with errors listed before warnings.
            AllMessages = new CompositeCollection();
            AllMessages.Add(new CollectionContainer() { Collection = ErrorMessages });
            AllMessages.Add(new CollectionContainer() { Collection = WarningMessages });
        }

        public IAtlasController Atlas { get; set; }

        public IUploadResultCallback Callback { get; set; }

        public CompositeCollection AllMessages { get; set; }

        /// <summary>
        /// UploadQuery and UploadResult hold the last query run and its result, which
        /// PreviewErrorCommand reads. Both are null before the first run.
        /// </summary>
        private RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery UploadQuery { get; set; }

        private ResolveUploadResult UploadResult { get; set; }

        public async Task RunUploadAsync(RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.UploadQuery uploadQuery)
        {
            try
            {
                UploadQuery = uploadQuery;
                Title = uploadQuery.Title;
                // Running is set before any work starts, so the screen can show the busy state.
                UploadResultStatistics.Status = RuntimeStatus.Running;
                StatusText = string.Empty;
                StatusTextTooltip = string.Empty;

                // NB!!!!!!!!!! Use this to update GUI controls so that they re-render
                await DispatcherHelperExt.DoEventsAsync();

                // Timing starts after the UI refresh, so Elapsed covers only the upload call.
                var stopwatch = Stopwatch.StartNew();
                // The upload call is synchronous and is not awaited, so it holds the calling
                // thread until it returns.
                UploadResult = Atlas.GetUploadLogic().RunUploadQuery(uploadQuery, false);
                stopwatch.Stop();

                // Any error in the result marks the whole run as Error, even when some records
                // were written.
                var status = UploadResult.HasErrors ? RuntimeStatus.Error : RuntimeStatus.Success;
                UploadResultStatistics.Status = status;

                // Update results
                string returnValue = UploadResult.GetReturnFieldValue();
                // Counts are summed over all logs. For example, logs with 3 and 2 inserted records
                // give 5 inserts.
                var inserts = UploadResult.Logs.Sum(l => l.InsertedRecords);
                var updates = UploadResult.Logs.Sum(l => l.UpdatedRecords);
                var deletes = UploadResult.Logs.Sum(l => l.DeletedRecords);

                UploadResultStatistics.Update(inserts, updates, deletes);
                UploadResultStatistics.SetReturnValue(returnValue);

                // The label gets friendly text. The tooltip shows the exact elapsed time in the
                // general format, such as 0:00:01.5 for one and a half seconds.
                StatusText = "Completed in " + FriendlyTimeConverter.FormatTimeSpan(stopwatch.Elapsed);
                StatusTextTooltip = string.Format("Completed in {0:g}", stopwatch.Elapsed);

                // Populate messages
                var messagesIterator = UploadResult.Logs
                                            .SelectMany(log => log.ErrorMessages
                                                                .Values
                                                                .SelectMany(v => v))
                                                                .Select(s => GetMessage(LogMessageType.Error, s));


                // Each log's message dictionary maps keys to lists of strings. The lists are
                // flattened across all logs in log order, and each string becomes one message.
                var warningCollection = UploadResult.Logs
                                        .SelectMany(log => log.WarningMessages
                                                            .Values
                                                            .SelectMany(v => v))
                                                            .Select(s => GetMessage(LogMessageType.Warning, s));

                // Both queries are lazy and only run inside AddRange, after the lists are cleared.
                ErrorMessages.Clear();
                ErrorMessages.AddRange(messagesIterator);

                WarningMessages.Clear();
                WarningMessages.AddRange(warningCollection);

                // HasWarningsAndErrors is computed, so its change is raised once both lists are
                // refilled.
                RaisePropertyChanged(() => HasWarningsAndErrors);
            }
            catch (Exception x)
            {
                // A failure anywhere in the run is shown as an error message and marks the status
                // as Error. Other values set before the failure are left as they are.
                UploadResultStatistics.Status = RuntimeStatus.Error;
                Atlas.ShowErrorMessage("Upload failed", x);
            }
        }

        private static LogItemMessage GetMessage(LogMessageType type, string s)
        {
            // Passes 0 as the line limit, so Lines stays empty and only Header holds the first
            // line of the message.
            return new LogItemMessage(type, s, 0);
        }

        private readonly ObservableCollection<LogItemMessage> _errorMessages = new ObservableCollection<LogItemMessage>();

        private readonly ObservableCollection<LogItemMessage> _warningMessages = new ObservableCollection<LogItemMessage>();

        public ObservableCollection<LogItemMessage> ErrorMessages
        {
            get { return _errorMessages; }
        }

        public ObservableCollection<LogItemMessage> WarningMessages
        {
            get { return _warningMessages; }
        }

        public bool HasWarningsAndErrors
        {
            // True only when both lists are non-empty; errors alone or warnings alone give false.
            get { return ErrorMessages.Any() && WarningMessages.Any(); }
        }

        public static UploadResultViewModel SampleSuccess
        {
            get
            {
                try
                {
                    var model = CreateSample();
                    model.UploadResultStatistics.SetReturnValue("JN_001");
                    model.UploadResultStatistics.Status = RuntimeStatus.Success;

                    return model;
                }
                catch (Exception x)
                {
                    // Rethrows with the full text of the original exception as the message.
                    throw new Exception(x.ToString());
                }
            }
        }

        public static UploadResultViewModel SampleError
        {
            get
            {
                try
                {
                    var model = CreateSample();
                    model.UploadResultStatistics.Status = RuntimeStatus.Error;
                    model.ErrorMessages.Add(GetMessage(LogMessageType.Error, "Error 1"));
                    model.ErrorMessages.Add(GetMessage(LogMessageType.Error, "Error 2"));
                    model.ErrorMessages.Add(GetMessage(LogMessageType.Error, "Error 3"));
                    model.WarningMessages.Add(GetMessage(LogMessageType.Warning, "Warning 1"));
                    model.WarningMessages.Add(GetMessage(LogMessageType.Warning, "Warning 2"));

                    return model;
                }
                catch (Exception x)
                {
                    throw new Exception(x.ToString());
                }
            }
        }

        public static UploadResultViewModel SampleRunning
        {
            get
            {
                try
                {
                    var model = CreateSample();
                    model.UploadResultStatistics.Status = RuntimeStatus.Running;

                    return model;
                }
                catch (Exception x)
                {
                    throw new Exception(x.ToString());
                }
            }
        }

        private static UploadResultViewModel CreateSample()
        {
            // With a null controller and callback, the sample can be displayed but not run.
            var uploadResultDialog = new UploadResultViewModel(null, null)
            {
                Title = "Update AX Credit Limits"
            };

            uploadResultDialog.BackCommand = new RelayCommand(() => { });
            // The sample counts go in the same order that RunUploadAsync passes inserts, updates
            // and deletes.
            uploadResultDialog.UploadResultStatistics.Update(3, 2, 11);

            return uploadResultDialog;
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public UploadResultStatisticsViewModel UploadResultStatistics { get; set; }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand PreviewErrorCommand
        {
            get
            {
                // A new command is made on every read. It has no CanExecute, so it is always
                // enabled.
                return new RelayCommand(() =>
                {
                    try
                    {
                        var vm = new UploadErrorLogViewModel();
                        // Reads the query and result stored by the last RunUploadAsync.
                        vm.Initialize(Atlas, UploadQuery, UploadResult);
                        var parameter = ShowDialogParameter.CreateWindow(vm).
                            SetTitle("Upload errors").DockBesidePane(false).SetSize(600, 440);

                        // The error log window opens through the callback, undocked, at 600 by
                        // 440.
                        Callback.ShowPopup(parameter);
                    }
                    catch (Exception x)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when trying to preview upload error", x);
                    }
                });
            }
        }

        private string _statusText;

        /// <summary>
        /// Gets the status text.
        /// </summary>
        public string StatusText
        {
            get => _statusText;
            set => Set(ref _statusText, value);
        }

        private string _statusTextTooltip;

        /// <summary>
        /// Gets the status text tooltip.
        /// </summary>
        public string StatusTextTooltip
        {
            get => _statusTextTooltip;
            set => Set(ref _statusTextTooltip, value);
        }
    }
}
