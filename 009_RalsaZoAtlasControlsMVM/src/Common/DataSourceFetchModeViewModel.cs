/*
 * Wraps each fetch mode with a short display label so lists and combo boxes can bind to it. The
 * two static instances are the only items in Values. GetValue returns the instance for a mode and
 * throws InvalidOperationException when none matches, because it uses First. Equality compares
 * hash codes, which are taken from the enum value, so two wrappers of the same mode are equal.
 * ToString gives the enum name, not the label.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    /// <summary>
    ///     Class that enables binding to enum values.
    /// </summary>
    public class DataSourceFetchModeViewModel
    {
        #region Public Fields

        public static DataSourceFetchModeViewModel OneToOne =
            new DataSourceFetchModeViewModel(DataSourceFetchMode.OneToOne, "1-1");

        public static DataSourceFetchModeViewModel OneToMany =
            new DataSourceFetchModeViewModel(DataSourceFetchMode.OneToMany, "1-n");

        #endregion Public Fields

        #region Public Properties

        public DataSourceFetchMode Value { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// A new list is built on each read, but it holds the same two shared instances, so a bound
        /// selection still matches by reference.
        /// </summary>
        public static List<DataSourceFetchModeViewModel> Values
        {
            get
            {
                return new List<DataSourceFetchModeViewModel>(new[]
                                                      {
                                                          OneToOne,
                                                          OneToMany
                                                      });
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public DataSourceFetchModeViewModel(DataSourceFetchMode value, string label)
        {
            Value = value;
            Label = label;
        }

        #endregion Public Constructors

        #region Public Methods

        public static DataSourceFetchModeViewModel GetValue(DataSourceFetchMode sort)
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
