/*
 * Wraps each column type with a display label for binding; some labels are fixed text and others
 * come from the shared label instance. The six wrappers are private static fields exposed only
 * through Values, which builds a new list of them in a fixed order on every read. GetValue finds
 * the wrapper for a column type and throws InvalidOperationException when there is none. Equality
 * compares hash codes taken from the enum value, and ToString returns the enum name.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    /// <summary>
    ///     This file is necessary to build custom add custom text for the enumerators Also see
    ///     DataSourceFetchModeViewModelConverter.cs
    /// </summary>
    public class ColumnTypeViewModel
    {
        #region Private Fields

        private static ColumnTypeViewModel AxField =
            new ColumnTypeViewModel(ColumnType.AXField, "Ax Field");

        private static ColumnTypeViewModel CalculatedField =
           new ColumnTypeViewModel(ColumnType.CalculatedField, AtlasLabel.Instance.CalculationExpression);

        private static ColumnTypeViewModel ManagedColumn =
                    new ColumnTypeViewModel(ColumnType.ManagedColumn, "Managed Column");

        private static ColumnTypeViewModel Rank =
                    new ColumnTypeViewModel(ColumnType.Rank, AtlasLabel.Instance.Rank);

        private static ColumnTypeViewModel RunningBalance =
                    new ColumnTypeViewModel(ColumnType.RunningBalance, "Managed RunningBalance");

        private static ColumnTypeViewModel Percentage =
                    new ColumnTypeViewModel(ColumnType.Percentage, AtlasLabel.Instance.PercentageOn);

        #endregion Private Fields

        #region Public Properties

        public ColumnType Value { get; set; }

        public string Label { get; set; }

        public static List<ColumnTypeViewModel> Values
        {
            get
            {
                return new List<ColumnTypeViewModel>(new[]
                                                {
                                                AxField,
                                                CalculatedField,
                                                ManagedColumn,
                                                Rank,
                                                RunningBalance,
                                                Percentage
                });
            }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// The constructor is public, so extra wrappers can be made; such a wrapper equals the
        /// shared one of the same column type, because equality uses only the value.
        /// </summary>
        public ColumnTypeViewModel(ColumnType value, string label)
        {
            Value = value;
            Label = label;
        }

        #endregion Public Constructors

        #region Public Methods

        public static ColumnTypeViewModel GetValue(ColumnType colType)
        {
            // Values is rebuilt for each lookup, so every call allocates a small list and scans
            // its six items in order.
            return Values.First(val => val.Value.Equals(colType));
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            return obj != null && obj.GetHashCode().Equals(GetHashCode());
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        #endregion Public Methods
    }
}
