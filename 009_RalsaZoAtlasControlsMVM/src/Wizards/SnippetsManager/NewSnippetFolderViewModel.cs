/*
 * Prompts for the name of a new snippet folder by handing the naming callback to its base title
 * prompt, and adds a back command the host can set.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    /// <summary>
    /// ViewModel to create a new folder in the snippet library. Take name as parameter
    /// </summary>
    public class NewSnippetFolderViewModel : NewTitlePromptViewModel
    {
        public NewSnippetFolderViewModel(Action<string> setTitleCallback) : base(setTitleCallback)
        {

        }

        /// <summary>
        /// Settable by the host, because the base prompt is given only the title callback.
        /// </summary>
        public RelayCommand BackCommand { get; set; }
    }
}
