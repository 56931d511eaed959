/*
 * A selectable split-by column option built from one upload template column. Key holds the field
 * key that is stored on the statement, Name and Label hold the field's name and label, and State
 * holds the application state the builder passes in.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders
{
    public class UploadColumnItem : ViewModelBase
    {
        public UploadColumnItem(ApplicationState state)
        {
            State = state;
        }

        public ApplicationState State { get; }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        public string Key { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
    }
}
