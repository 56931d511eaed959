/*
 * Represents one lookup menu entry. It can be a group with children, a separator, an entry with a
 * fixed value, or an entry whose value comes from a callback. GetValueTask gives every kind the
 * same way to produce its value: a TaskCompletionSource whose Result carries a success flag and
 * the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Controls.MVM.Common.Lookup
{
    public class LookupItemViewModel
    {
        #region internal types
        public class Result
        {
            public Result(bool success, string value)
            {
                Success = success;
                Value = value;
            }

            public bool Success { get; }
            public string Value { get; }
        }

        public delegate TaskCompletionSource<Result> GetValueDelegate();

        #endregion internal types

        public bool IsEnabled { get; set; } = true;

        public List<LookupItemViewModel> Children { get; } = new List<LookupItemViewModel>();

        /// <summary>
        /// The default no-op actions let callers invoke these without a null check.
        /// </summary>
        public Action OnHover { get; set; } = () => { };
        public Action OnLeave { get; set; } = () => { };

        /// <summary>
        /// Private, so an item built without a label comes only from Separator.
        /// </summary>
        private LookupItemViewModel()
        {  }

        public static LookupItemViewModel Separator()
        {
            return new LookupItemViewModel {IsSeparator = true};
        }

        public LookupItemViewModel(string label)
        {
            Label = label;
        }

        public LookupItemViewModel(string label, GetValueDelegate getValueCallback)
        {
            Label = label;
            GetValueCallback = getValueCallback;
        }

        public LookupItemViewModel(string label, string constantValue)
        {
            Label = label;
            ConstantValue = constantValue;
            IsConstantValue = true;
        }

        public bool IsConstantValue { get; }
        public string Label { get; }
        public string ConstantValue { get; }
        public bool IsSeparator { get; set; }

        private GetValueDelegate GetValueCallback { get; }

        /// <summary>
        /// Callback entries return the callback's own source. All others complete at once with
        /// success true and ConstantValue, which is null for group and separator entries. An
        /// exception thrown by the callback itself faults the returned source rather than reaching
        /// the caller.
        /// </summary>
        public TaskCompletionSource<Result> GetValueTask()
        {
            var tcs = new TaskCompletionSource<Result>();
            try
            {
                if (GetValueCallback != null)
                {
                    return GetValueCallback();
                }
                else
                {
                    tcs.SetResult(new Result(true, ConstantValue));
                }
            }
            catch(Exception ex)
            {
                tcs.SetException(ex);
            }

            return tcs;
        }
    }
}
