/*
 * Pairs a RelayCommand with a label and tooltip so a view can bind one object for both.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class CommandViewModel : ViewModelBase
    {
        public RelayCommand Command { get; set; }
        public string Label { get; set; }
        public string ToolTip { get; set; }
        public CommandViewModel(RelayCommand command)
        {
            Command = command;
        }

        public CommandViewModel()
        { }
    }
}
