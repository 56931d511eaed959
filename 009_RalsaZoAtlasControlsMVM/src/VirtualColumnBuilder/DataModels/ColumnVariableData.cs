/*
 * Serializable state of a column placeholder: its column index, its operator, and whether it
 * renders as a plain column or as a variable.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels
{
    using System;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

    [Serializable]
    public class ColumnVariableData : VariableData
    {
        public int ColumnIndex { get; set; }
        public TextOperator Operator { get; set; }
        public ColumnVariableType VariableType { get; set; }
        /// <summary>
        /// Shallow copy, so the Formatting object is shared with the original.
        /// </summary>
        public ColumnVariableData Clone()
        {
            return (ColumnVariableData)this.MemberwiseClone();
        }
    }
}
