/*
 * Edits formula variables: rebinding a ColumnVariable to another field, setting a custom format's
 * text, switching a variable's TextOperator between Label and Value, and creating a Variable from
 * a VisitorToken and its text.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Visitor;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public interface IVariableOperations
    {
        void ChangeVariableField(ColumnVariable variable, OutputFieldNode field);
        void SetVariableFormat(CustomFormat customFormat, string customFormatText);
        void SetOperatorValue(ColumnVariable variable, TextOperator newOperator);
        Variable CreateVariable(FormulaTextEditor editor, VisitorToken token, string text,
            IAtlasFormulaOperations atlasFormulaOperations);
    }
}
