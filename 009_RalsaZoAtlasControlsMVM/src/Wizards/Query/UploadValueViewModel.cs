/*
 * Holds one editable upload value that reads as an empty string when unset, and shows a 1-based
 * position from the callback, so index 0 displays as 1.
 */
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public class UploadValueViewModel : ViewModelBase
    {
        private string _value;

        public UploadValueViewModel(IUploadValueViewModelCallback callback)
        {
            Callback = callback;
        }

        public int DisplayIndex => Callback.GetIndex(this) + 1;

        public IUploadValueViewModelCallback Callback { get; private set; }

        
        public string Value
        {
            get => _value ?? string.Empty;
            set => Set(() => Value, ref _value, value);
        }
    }
}
