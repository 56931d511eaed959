/*
 * Hosts the two-tab start screen for a new upload or batch: tab 0 holds the type-and-title options
 * and the other tab holds the snippet library. The shared Next button, its label and the help
 * panel all follow ActiveTabIndex and forward to whichever child is on the active tab. Any failure
 * while continuing is shown as an error message.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewOptions
{
    public class NewUploadBatchContainerViewModel : ViewModelBase
    {
        int _activeTabIndex;

        public NewUploadBatchContainerViewModel(IAtlasController atlas, NewUploadBatchOptionsViewModel newOptions, SnippetsLibrarySelectorViewModel snippetsLibrary, bool isBatch)
        {
            Atlas = atlas;
            NewOptions = newOptions;
            SnippetsLibrary = snippetsLibrary;
            IsBatch = isBatch;
        }

        /// <summary>
        /// IsBatch changes only this heading; the tabs and the Next button behave the same for
        /// uploads and batches.
        /// </summary>
        public string Title => IsBatch ? "New Batch" : "New Upload";

        IAtlasController Atlas { get; set; }

        public NewUploadBatchOptionsViewModel NewOptions { get; set; }

        public SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }

        bool IsBatch { get; }

        public static NewUploadBatchContainerViewModel Sample
        {
            get
            {
                try
                {
                    return new NewUploadBatchContainerViewModel(null, NewUploadBatchOptionsViewModel.Sample, SnippetsLibrarySelectorViewModel.SampleNormal, false) { BackCommand = new RelayCommand(() => { }) };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public int ActiveTabIndex
        {
            get => _activeTabIndex;
            set
            {
                Set(() => ActiveTabIndex, ref _activeTabIndex, value);
                // An empty property name tells bindings that every property changed, so Help,
                // NextButtonLabel and NextCommand are all re-read for the new tab.
                RaisePropertyChanged(string.Empty);
                // Asks WPF to re-query CanExecute, because the Next button's enabled state now
                // comes from a different child command.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        public HelpViewModel Help
        {
            get
            {
                // Tab 0 shows the options' help and any other index shows the snippet library's; a
                // child without help falls back to HelpViewModel.Empty.
                var helpModel = ActiveTabIndex == 0 ? NewOptions.Help : SnippetsLibrary.Help;

                return helpModel ?? HelpViewModel.Empty;
            }
        }

        public string NextButtonLabel => ActiveTabIndex == 0 ? "Next" : "Load";

        /// <summary>
        /// A new command is built on every read, and its CanExecute mirrors the active child's
        /// command, so Next is enabled only when that child could run.
        /// </summary>
        public RelayCommand NextCommand => new RelayCommand(() =>
        {
            try
            {
                if (ActiveTabIndex == 0)
                {
                    // call action in NewOptions child control
                    NewOptions.ActionCommand.Execute(null);
                }
                else
                {
                    // call load on SnippetLibrary child control
                    SnippetsLibrary.LoadSnippetCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Unable to continue", ex);
            }
        }, () => ActiveTabIndex == 0 ? NewOptions.ActionCommand.CanExecute(null) : SnippetsLibrary.LoadSnippetCommand.CanExecute(null));

        /// <summary>
        /// Assigned by whoever creates this screen; the sample gives it an empty action.
        /// </summary>
        public RelayCommand BackCommand { get; set; }
    }
}
