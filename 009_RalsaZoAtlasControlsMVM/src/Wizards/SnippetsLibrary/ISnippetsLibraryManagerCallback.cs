/*
 * Lets the snippets library manager ask its host to show a popup.
 */


namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public interface ISnippetsLibraryManagerCallback
    {
        void ShowPopup(ShowDialogParameter parameter);
    }
}
