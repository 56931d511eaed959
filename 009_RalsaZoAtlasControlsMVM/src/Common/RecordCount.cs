/*
 * Holds one labelled count with change notification on Value, Callback and IsVisible, so a
 * filtered list can show or hide it. Value is typed object so it can carry either a number or
 * text.
 */
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class RecordCount : ViewModelBase
    {
        private object _value;
        private IRecordCount _callback;
        /// <summary>
        /// Starts visible; setting it false lets the owner's filtered view drop this entry.
        /// </summary>
        private bool _isVisible = true;

        public RecordCount(string label, IRecordCount callback)
        {
            _callback = callback;
            Label = label;
        }

        public string Label { get; set; }
        public object Value
        {
            get { return _value; }
            set
            {
                Set(() => Value, ref _value, value);
            }
        }

        public IRecordCount Callback
        {
            get { return _callback; }
            set
            {
                Set(() => Callback, ref _callback, value);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(() => IsVisible, ref _isVisible, value); }
        }
    }
}
