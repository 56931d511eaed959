/*
 * Folder groups share the host's selected SnippetNode2, which they can set, and the host's command
 * that loads a snippet.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public interface ISnippetFolderGroupCallback
    {
        SnippetNode2 SelectedSnippet { get; set; }
        GalaSoft.MvvmLight.Command.RelayCommand LoadSnippetCommand { get; }
    }
}
