/*
 * Pairs each ReportLayout value with a display label and keeps the three pairs as shared static
 * instances for pickers. Values returns those instances in display order. GetValue maps a
 * ReportLayout back to its shared instance. Equality and hashing go by Value alone, so a
 * separately built instance with the same layout matches the shared one in lists and bindings.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using Action = System.Action;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class ReportLayoutViewModel
    {
        #region Static members
        #region Values collection

        public static ReportLayoutViewModel Tabular = new ReportLayoutViewModel(ReportLayout.Tabular, AtlasLabel.Instance.Tabular);
        public static ReportLayoutViewModel Compact = new ReportLayoutViewModel(ReportLayout.Compact, "Compact");
        public static ReportLayoutViewModel Sparklines = new ReportLayoutViewModel(ReportLayout.Sparklines, "Sparklines");

        /// <summary>
        /// Each read builds a new list, so a caller can add or remove entries without affecting
        /// other callers. The elements are still the shared static instances.
        /// </summary>
        public static List<ReportLayoutViewModel> Values =>
            new List<ReportLayoutViewModel>
                (
                    new[]
                    {
                        Tabular,
                        Compact,
                        Sparklines
                    }.ToList()
                );

        #endregion Values collection

        public ReportLayoutViewModel(ReportLayout value, string label)
        {
            Value = value;
            Label = label;
        }

        public ReportLayout Value { get; set; }
        public string Label { get; set; }

        #endregion Static members

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Compares hash codes, which come from Value, so two instances with the same layout are
        /// equal whatever their labels.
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
        /// First throws InvalidOperationException when no listed instance has the given layout.
        /// </summary>
        public static ReportLayoutViewModel GetValue(ReportLayout reportType)
        {
            return Values.First(val => val.Value.Equals(reportType));
        }
    }
}
