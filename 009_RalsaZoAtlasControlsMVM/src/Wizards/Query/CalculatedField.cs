/*
 * View model for a calculated report column, a rank, running balance, percentage or static
 * formula, that raises property-change notifications through MVVM Light. Its displayed label falls
 * back to Name when no custom display label is set. Whether the column counts as numeric follows
 * from its calculation type and, for static columns, from the first character of the formula.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public class CalculatedField : ViewModelBase, IOutputField
    {
        public System.Guid ServerQueryVmId { get; set; }
        public System.Guid ServerQueryId { get; set; }
        public int MasterQueryIndex { get; set; }
        public System.Guid MasterQueryId { get; set; } = System.Guid.Empty;
        public System.Guid MasterQueryVmId { get; set; } = System.Guid.Empty;

        private const string RankLabel = "Row";
        private const string RunningBalanceLabel = "Balance";
        private const string ManagedLabel = "Calculation";
        private const string CalculationLabel = "Calculation";
        private const string PercentageLabel = "Percentage";

        private string _customLabel;
        private string _CustomDisplayLabel;

        /// <summary>
        /// Creates the field and style lists up front, while ContextQueries stays null.
        /// </summary>
        public CalculatedField()
        {
            Fields = new List<IOutputField>();
            StyleProperties = new StyleFieldProperties();
        }

        public string Name { get; set; }

        public string DisplayLabel
        {
            get
            {
                // An empty custom display label counts as unset, so "" shows Name.
                if (!string.IsNullOrEmpty(CustomDisplayLabel))
                    return CustomDisplayLabel;

                return Name;
            }
        }

        public string CustomLabel
        {
            get => _customLabel;
            set => Set(() => CustomLabel, ref _customLabel, value);
        }

        public string CustomDisplayLabel
        {
            get => _CustomDisplayLabel;
            set
            {
                // DisplayLabel depends on this value, so it is announced only when Set reports an
                // actual change.
                if (Set(() => CustomDisplayLabel, ref _CustomDisplayLabel, value))
                    RaisePropertyChanged(() => DisplayLabel);
            }
        }

        public CalculationType Type
        {
            get => _type;
            set => Set(() => Type, ref _type, value);
        }

        public StyleFieldProperties StyleProperties { get; set; }

        public bool IsNumeric
        {
            get
            {
                switch (Type)
                {
                    case CalculationType.Calculation:
                        // For static columns an empty formula counts as numeric. "'abc" is text,
                        // while "A1+B1" is numeric. Types not listed here are non-numeric.
                        if (string.IsNullOrEmpty(Formula))
                        {
                            return true;
                        }

                        return !Formula.StartsWith("'");

                    case CalculationType.Ranking:
                    case CalculationType.RunningBalance:
                    case CalculationType.Percentage:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public string Formula
        {
            // Never returns null, so a null formula reads as "".
            get => _formula ?? "";
            set => Set(() => Formula, ref _formula, value);
        }
        public List<IOutputField> Fields { get; set; }
        private CalculationType _type;
        private string _formula;
        public List<Dataview> ContextQueries { get; set; }
    }
}
