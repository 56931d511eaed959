/*
 * Holds a progress dialog's label, counts, percentage and action commands, and raises CloseRequest
 * when asked to close. Report takes a zero-based position and a total. It stores a one-based count
 * and the percentage, then refreshes Subtitle, whose text comes from a replaceable
 * SubtitleCallback. ReportAsync does the same and then lets the dispatcher process pending work,
 * so the UI can redraw during a long loop.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.CommonClient.WPF.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class ProgressViewModel : ViewModelBase, IViewModelDialog
    {
        double _percentage;
        int _current;
        int _total;
        private string _label;

        public string Label
        {
            get => _label;
            set => Set(() => Label, ref _label, value);
        }

        public static ProgressViewModel Sample
        {
            get
            {
                var actions = new List<CommandViewModel>()
                {
                    new CommandViewModel(new RelayCommand(() => {})){Label = "Cancel"},
                    new CommandViewModel(new RelayCommand(() => {})){Label = "Action 1"},
                    new CommandViewModel(new RelayCommand(() => {})){Label = "Action 2"}
                };
                var progress = new ProgressViewModel() { Label = "This is a sample label view model" };
                progress.Actions.AddRange(actions);
                return progress;
            }
        }

        public double Percentage
        {
            get => _percentage;
            set => Set(() => Percentage, ref _percentage, value);
        }

        public int Current
        {
            get => _current;
            set => Set(() => Current, ref _current, value);
        }

        public int Total
        {
            get => _total;
            set => Set(() => Total, ref _total, value);
        }

        public List<CommandViewModel> Actions { get; } = new List<CommandViewModel>();
        public bool SetParentWindow { get; set; }

        public void Report(int current, int total)
        {
            // current is zero-based, so it is stored one higher: Report(0, 4) gives Current 1 and
            // Percentage 25.
            Current = current + 1;
            Total = total;
            // When the total is zero or less, Percentage keeps its previous value, so no infinite
            // or NaN figure is produced.
            if (Total > 0)
            {
                Percentage = (double)Current / Total * 100;
            }
            // Subtitle is computed, so its change must be announced by hand after the counts
            // change.
            RaisePropertyChanged(() => Subtitle);
        }

        public async Task ReportAsync(int current, int total)
        {
            Report(current, total);
            await DispatcherHelperExt.DoEventsAsync();
        }

        public Func<int, int, string> SubtitleCallback
        {
            get => _subtitleCallback;
            set
            {
                // Subtitle is announced again only when Set reports that the callback actually
                // changed.
                if(Set(() => SubtitleCallback, ref _subtitleCallback, value))
                {
                    RaisePropertyChanged(() => Subtitle);
                }
            }
        }

        /// <summary>
        /// The default subtitle looks like "1,234 / 5,000", using the current culture's group
        /// separator.
        /// </summary>
        Func<int, int, string> _subtitleCallback = (current, total) => $"{current:N0} / {total:N0}";

        public string Subtitle
        {
            get
            {
                return SubtitleCallback(Current, Total);
            }
        }

        /// <summary>
        /// Close raises this event; if no handler is attached, Close does nothing.
        /// </summary>
        public event Action CloseRequest;

        public void Close()
        {
            this.CloseRequest?.Invoke();
        }
    }
}
