/*
 * Wraps each aggregation with a localized display label and groups the wrappers into the choice
 * lists offered for different column kinds. The six static instances are created when the type is
 * initialised, reading their labels from the shared label instance at that moment. The constructor
 * is private, so no other instances exist. GetValue searches all six and throws
 * InvalidOperationException for a value not among them. Equality compares hash codes taken from
 * the enum value, and ToString gives the enum name, not the label.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class AggregationTypeViewModel
    {
        #region Public Fields

        /// <summary>
        /// Each label is read once here; a later change in the label source does not reach these
        /// wrappers unless Label is set again.
        /// </summary>
        public static AggregationTypeViewModel None =
            new AggregationTypeViewModel(RalsaZo.Atlas.Common.PCL.Aggregation.None, AtlasLabel.Instance.None);

        public static AggregationTypeViewModel Average =
            new AggregationTypeViewModel(RalsaZo.Atlas.Common.PCL.Aggregation.Average, AtlasLabel.Instance.Average);

        public static AggregationTypeViewModel Count =
            new AggregationTypeViewModel(RalsaZo.Atlas.Common.PCL.Aggregation.Count, AtlasLabel.Instance.Count);

        public static AggregationTypeViewModel Maximum =
            new AggregationTypeViewModel(RalsaZo.Atlas.Common.PCL.Aggregation.Maximum, AtlasLabel.Instance.Maximum);

        public static AggregationTypeViewModel Minimum =
            new AggregationTypeViewModel(RalsaZo.Atlas.Common.PCL.Aggregation.Minimum, AtlasLabel.Instance.Minimum);

        public static AggregationTypeViewModel Sum = new AggregationTypeViewModel(RalsaZo.Atlas.Common.PCL.Aggregation.Sum, AtlasLabel.Instance.Sum);

        #endregion Public Fields

        #region Private Properties

        /// <summary>
        /// The complete set in a fixed order: None, Sum, Count, Average, Maximum, Minimum. It is
        /// used only by GetValue.
        /// </summary>
        private static List<AggregationTypeViewModel> AllAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>(new[]
                                                      {
                                                          None,
                                                          Sum,
                                                          Count,
                                                          Average,
                                                          Maximum,
                                                          Minimum
                                                      });
            }
        }

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Read-only, unlike Label, so a wrapper always stands for the same aggregation.
        /// </summary>
        public RalsaZo.Atlas.Common.PCL.Aggregation Value { get; }

        public string Label { get; set; }

        /// <summary>
        /// Every list property returns a fresh list of the shared instances, so callers may change
        /// their copy freely and bound selections still match by reference.
        /// </summary>
        public static List<AggregationTypeViewModel> NonFormulaNumericAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>(new[]
                                                      {
                                                          None,
                                                          Sum,
                                                          Count
                                                      });
            }
        }

        /// <summary>
        /// Adds Average to the plain numeric choices; e.g. a formula column offers None, Sum,
        /// Count, Average, while NonFormulaNumericAggregations offers None, Sum, Count.
        /// </summary>
        public static List<AggregationTypeViewModel> FormulaNumericAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>(new[]
                                                      {
                                                          None,
                                                          Sum,
                                                          Count,
                                                          Average
                                                      });
            }
        }

        /// <summary>
        /// Same three choices as NonFormulaNumericAggregations, in the same order, but returned by
        /// its own property.
        /// </summary>
        public static List<AggregationTypeViewModel> TotalAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>(new[]
                {
                    None,
                    Sum,
                    Count
                });
            }
        }

        /// <summary>
        /// Maximum and Minimum appear in none of the public lists and are reached only through
        /// their static fields or GetValue.
        /// </summary>
        public static List<AggregationTypeViewModel> NonNumericAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>(new[]
                                                      {
                                                            None,
                                                            Count
                                                      });
            }
        }

        #endregion Public Properties

        #region Private Constructors

        private AggregationTypeViewModel(RalsaZo.Atlas.Common.PCL.Aggregation value, string label)
        {
            Value = value;
            Label = label;
        }

        #endregion Private Constructors

        #region Public Methods

        public static AggregationTypeViewModel GetValue(RalsaZo.Atlas.Common.PCL.Aggregation aggretation)
        {
            // The converter passes any Aggregation straight here, so a value with no wrapper makes
            // First throw during binding.
            return AllAggregations.First(val => val.Value.Equals(aggretation));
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
