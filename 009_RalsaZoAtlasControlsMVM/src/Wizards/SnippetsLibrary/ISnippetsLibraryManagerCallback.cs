/*
 * Lets the snippets library manager ask its host to show a popup.
 */
using RalsaZo.Atlas.ClientCore.MVM.Wizards;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public interface ISnippetsLibraryManagerCallback
    {
        void ShowPopup(ShowDialogParameter parameter);
    }
}
