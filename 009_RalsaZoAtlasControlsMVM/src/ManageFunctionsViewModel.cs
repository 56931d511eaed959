/*
 * Dialog model for restoring removed functions. Everything the view shows (button text, colour,
 * description, notice lines and visibility) derives from PublishedFormulaCount, where zero means
 * nothing to restore. The restore command runs UnpublishAction, if one is set, and then raises
 * CloseRequest so the host can close the dialog. These properties raise no change notifications,
 * so the count and date must be set before binding.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class ManageFunctionsViewModel : ViewModelBase, IViewModelDialog
    {
        public int PublishedFormulaCount { get; set; }
        public DateTime PublishedDateTime { get; set; }
        public Action UnpublishAction { get; set; }

        /// <summary>
        /// A new command object is built on every get. It can always execute, and it closes the
        /// dialog even when no action is set.
        /// </summary>
        public RelayCommand UnpublishCommand => new RelayCommand(() =>
        {
            UnpublishAction?.Invoke();
            Close();
        });

        private void Close() => CloseRequest?.Invoke();

        public event Action CloseRequest;

        public string PublishCommandText
        {
            get
            {
                string result;
                if (HasPublishedFormulas)
                    result = "Restore Atlas functions";
                else
                    result = "Close";
                return result;
            }
        }

        /// <summary>
        /// Returns a hex colour string: one for nothing to restore, another when formulas exist.
        /// </summary>
        public string ActionBackground
        {
            get
            {
                if (!HasPublishedFormulas) return "#a3171e";
                return "#02a662";
            }
        }


        /// <summary>
        /// Any non-zero count, including a negative one, counts as having formulas.
        /// </summary>
        public bool HasPublishedFormulas
        {
            get
            {
                return !PublishedFormulaCount.Equals(0);
            }
        }

        /// <summary>
        /// For example, a count of 5 gives "5 Atlas functions will be restored".
        /// </summary>
        public string ActionDescription
        {
            get
            {
                string result;
                if (HasPublishedFormulas)
                    result = $"{PublishedFormulaCount} Atlas functions will be restored";
                else
                    result = "No Atlas functions to restore";
                return result;
            }
        }

        public string NoticeLine0
        {
            get
            {
                string result;
                if (HasPublishedFormulas)
                    result = "Changes should not have been made to the structure of this";
                else
                    result = string.Empty;
                return result;
            }
        }

        /// <summary>
        /// The date uses the culture-dependent general short format "g".
        /// </summary>
        public string NoticeLine1
        {
            get
            {
                string result;
                if (HasPublishedFormulas)
                    result = $"workbook since functions were removed on {PublishedDateTime:g}";
                else
                    result = string.Empty;
                return result;
            }
        }


        /// <summary>
        /// Builds a sample with five formulas or none, stamped with the current time.
        /// </summary>
        public static ManageFunctionsViewModel CreateSample(bool hasPublished)
        {
            var vm = new ManageFunctionsViewModel()
            {
                PublishedFormulaCount = hasPublished ? 5 : 0,
                PublishedDateTime = DateTime.Now
            };
            return vm;
        }

        public Visibility HasPublishedVisibility
        {
            get
            {
                if (!HasPublishedFormulas) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }


        /// <summary>
        /// Returns a fresh creator whose indexer picks a sample by flag, e.g. Sample[true].
        /// </summary>
        public static SampleCreator Sample => new SampleCreator();

        public class SampleCreator
        {
            public ManageFunctionsViewModel this[bool hasPublished]
            {
                get
                {
                    return CreateSample(hasPublished);
                }
            }
        }
    }
}
