/*
 * Holds a selectable string value with change notification on IsSelected. SelectCallback is called
 * on every assignment to IsSelected, while SetIsSelected changes the flag without calling back.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class ValueItem : ViewModelBase
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Set raises PropertyChanged only when the value differs. The callback below runs
                // on every assignment, including one that repeats the current value.
                SetIsSelected(value);

                // Notify callback
                if (SelectCallback != null)
                {
                    SelectCallback(this);
                }
            } 
        }

        private string _value;

        /// <summary>
        /// Updates the flag and notifies bindings without invoking SelectCallback.
        /// </summary>
        public void SetIsSelected(bool value)
        {
            this.Set<bool>((Expression<Func<bool>>)(() => IsSelected), ref _isSelected, value);
        }

        /// <summary>
        /// Get or set the item's value.
        /// </summary>
        public string Value
        {
            // Never returns null: an unset or null value reads as an empty string.
            get => _value ?? string.Empty;
            set => _value = value;
        }

        /// <summary>
        /// Callback called whenever IsSelected is set, whether the item
        /// becomes selected or unselected.
        /// </summary>
        public Action<ValueItem> SelectCallback { get; set; }
    }
}
