/*
 * Pairs each SortOrder value with a label from AtlasLabel and keeps the three pairs as shared
 * static instances. Values lists all three, and ValuesWithoutNone leaves out None. GetValue maps a
 * SortOrder back to its shared instance. Equality and hashing use Value alone, so any instance
 * with the same order matches the shared one.
 */
using RalsaZo.Atlas.Common.PCL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class SortOrderViewModel
    {
        #region Static members
        #region Values collection

        public static SortOrderViewModel None = new SortOrderViewModel(SortOrder.None, AtlasLabel.Instance.None);
        public static SortOrderViewModel Ascending = new SortOrderViewModel(SortOrder.Ascending, AtlasLabel.Instance.Ascending);
        public static SortOrderViewModel Descending = new SortOrderViewModel(SortOrder.Descending, AtlasLabel.Instance.Descending);

        /// <summary>
        /// Each read returns a fresh list of the shared instances, so callers can change the list
        /// without affecting others.
        /// </summary>
        public static List<SortOrderViewModel> Values =>
            new List<SortOrderViewModel>
                (
                    new[]
                    {
                        None,
                        Ascending,
                        Descending
                    }
                );

        public static List<SortOrderViewModel> ValuesWithoutNone =>
            new List<SortOrderViewModel>
                (
                    new[]
                    {
                        Ascending,
                        Descending
                    }
                );
        #endregion Values collection

        public SortOrderViewModel(SortOrder value, string label)
        {
            Value = value;
            Label = label;
        }

        public SortOrder Value { get; set; }
        public string Label { get; set; }

        #endregion Static members

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// True whenever the other object's hash matches; for two SortOrderViewModel instances,
        /// that means the same Value regardless of label.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetHashCode().Equals(GetHashCode());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// First throws InvalidOperationException when no listed instance carries the given order.
        /// </summary>
        public static SortOrderViewModel GetValue(SortOrder sort)
        {
            return Values.First(val => val.Value.Equals(sort));
        }
    }
}
