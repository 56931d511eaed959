/*
 * Wraps each join mode with a display label for binding in lists and combo boxes. Inner and Outer
 * are the only items Values returns, and GetValue throws InvalidOperationException for a mode that
 * neither matches, since it uses First. Equality compares hash codes taken from the enum value, so
 * wrappers of the same mode are equal. ToString returns the enum name rather than the label.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    /// <summary>
    ///     Class that enables binding to enum values.
    /// </summary>
    public class DataSourceJoinModeViewModel
    {
        #region Public Fields

        public static DataSourceJoinModeViewModel Inner =
            new DataSourceJoinModeViewModel(DataSourceJoinMode.InnerJoin, "Inner");

        public static DataSourceJoinModeViewModel Outer =
            new DataSourceJoinModeViewModel(DataSourceJoinMode.OuterJoin, "Outer");

        #endregion Public Fields

        #region Public Properties

        public DataSourceJoinMode Value { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Each read gives a fresh list of the same two shared instances, so callers can change the
        /// list without affecting each other.
        /// </summary>
        public static List<DataSourceJoinModeViewModel> Values
        {
            get
            {
                return new List<DataSourceJoinModeViewModel>(new[]
                                                      {
                                                          Inner,
                                                          Outer
                                                      });
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public DataSourceJoinModeViewModel(DataSourceJoinMode value, string label)
        {
            Value = value;
            Label = label;
        }

        #endregion Public Constructors

        #region Public Methods

        public static DataSourceJoinModeViewModel GetValue(DataSourceJoinMode sort)
        {
            return Values.First(val => val.Value.Equals(sort));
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
