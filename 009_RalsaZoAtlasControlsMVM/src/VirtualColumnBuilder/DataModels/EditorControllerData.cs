/*
 * Serializable snapshot of one editor: its syntax, text and variable data, which for nested
 * editors contains further snapshots.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels
{
    using System;
    using System.Collections.Generic;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

    [Serializable]
    public class EditorControllerData
    {
        public EditorSyntax Syntax { get; set; }
        public string Text { get; set; }
        public List<VariableData> Variables { get; set; }

        /// <summary>
        /// Returns the raw Text, which may be null.
        /// </summary>
        public override string ToString()
        {
            return this.Text;
        }
    }
}
