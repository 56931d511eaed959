/*
 * Pairs each NumberSequenceCondition with a display label from AtlasLabel.Instance through three
 * shared instances. Values returns them in a new list on each read. GetValue maps a raw condition
 * back to its shared instance, and the label converter relies on that mapping.
 */
using RalsaZo.Atlas.Common.PCL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class NumberSequenceConditionViewModel
    {
        public static NumberSequenceConditionViewModel OnceOnlyModel = new NumberSequenceConditionViewModel(NumberSequenceCondition.OnceOnly, AtlasLabel.Instance.OnceOnly);
        public static NumberSequenceConditionViewModel InConnectionWithBalance = new NumberSequenceConditionViewModel(NumberSequenceCondition.InConnectionWithBalance, AtlasLabel.Instance.InConnectionWithBalance);
        public static NumberSequenceConditionViewModel EveryLine = new NumberSequenceConditionViewModel(NumberSequenceCondition.EveryLine, AtlasLabel.Instance.PerLine);

        public NumberSequenceConditionViewModel(NumberSequenceCondition value, string label)
        {
            this.Value = value;
            this.Label = label;
        }

        public NumberSequenceCondition Value { get; set; }

        public string Label { get; set; }

        public static List<NumberSequenceConditionViewModel> Values
        {
            get
            {
                return new List<NumberSequenceConditionViewModel>(new NumberSequenceConditionViewModel[]
                {
                    OnceOnlyModel, 
                    InConnectionWithBalance, 
                    EveryLine
                });
            }
        }

        public static NumberSequenceConditionViewModel GetValue(NumberSequenceCondition numSeqCondition)
        {
            // Compares the enum values directly and returns the shared instance. A condition
            // outside the three makes First throw InvalidOperationException.
            return Values.First(r => r.Value.Equals(numSeqCondition));
        }
    }
}
