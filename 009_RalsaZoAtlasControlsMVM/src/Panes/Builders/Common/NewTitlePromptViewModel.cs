/*
 * Prompts for the title of something new (a snippet folder, a suggestion list); the accept command
 * hands the typed title to the callback, which decides whether it is usable.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common
{
    public class NewTitlePromptViewModel : ViewModelBase
    {
        private string _title;

        public NewTitlePromptViewModel(Action<string> setTitleCallback)
        {
            SetTitleCallback = setTitleCallback;
        }

        private Action<string> SetTitleCallback { get; }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public RelayCommand AcceptCommand
        {
            get { return new RelayCommand(() => SetTitleCallback?.Invoke(Title), () => !string.IsNullOrWhiteSpace(Title)); }
        }
    }
}
