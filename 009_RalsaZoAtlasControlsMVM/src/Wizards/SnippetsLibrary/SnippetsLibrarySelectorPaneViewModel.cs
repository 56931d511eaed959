/*
 * Holds the snippets library selector shown in a pane, with a back command property the view can
 * bind to; the static Sample wraps the library's normal design-time sample.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SnippetsLibrarySelectorPaneViewModel : ViewModelBase
    {
        public SnippetsLibrarySelectorPaneViewModel(SnippetsLibrarySelectorViewModel library)
        {
            Library = library;
        }

        public SnippetsLibrarySelectorViewModel Library { get; set; }

        public RelayCommand BackCommand { get; set; }

        public static SnippetsLibrarySelectorPaneViewModel Sample
        {
            get
            {
                try
                {
                    // Any failure is rethrown as a plain exception whose message is the original's
                    // full text, including its stack trace.
                    return new SnippetsLibrarySelectorPaneViewModel(SnippetsLibrarySelectorViewModel.SampleNormal);
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.ToString());
                }
            }
        }
    }
}
