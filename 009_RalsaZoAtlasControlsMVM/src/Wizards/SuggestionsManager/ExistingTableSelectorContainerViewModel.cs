/*
 * Holds a title, a back command and a table selector for one screen, all supplied by the caller;
 * the constructor only stores the title and the selector.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager
{
    using RalsaZo.Atlas.Common.Interfaces;
    using RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager.TableSelector;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;

    public class ExistingTableSelectorContainerViewModel : ViewModelBase
    {
        public TableSelectorViewModel TableSelector { get; set; }

        public RelayCommand BackCommand { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Design sample built from the selector's SampleNormal instance, with a back command that
        /// does nothing.
        /// </summary>
        public static ExistingTableSelectorContainerViewModel Sample
        {
            get
            {
                try
                {
                    return new ExistingTableSelectorContainerViewModel("Suggestions", TableSelectorViewModel.SampleNormal)
                    {
                        BackCommand = new RelayCommand(() => { }),
                    };
                }
                catch (System.Exception exception)
                {
                    // Rethrows as a plain Exception whose message is the original's full ToString
                    // text, including its type, message and stack trace.
                    throw new System.Exception(exception.ToString());
                }
            }
        }

        public ExistingTableSelectorContainerViewModel(string title, TableSelectorViewModel tableSelector)
        {
            this.Title = title;
            this.TableSelector = tableSelector;
        }
    }
}
