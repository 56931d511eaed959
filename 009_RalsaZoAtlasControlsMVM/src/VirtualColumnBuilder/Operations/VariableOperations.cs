/*
 * Changes and builds the variables of formula text editors. Changing a column variable's field, a
 * format or an operator is followed by invalidating formulas through the injected text editor
 * operations, so the editor and its navigation host both see the change. CreateVariable turns a
 * parsed formula token into a variable. A nested token becomes a new nested editor loaded with its
 * sub-expression and wrapped in an editor variable, while variable and column tokens become column
 * variables bound to the host's field at the token's column index.
 */
using RalsaZo.Atlas.CommonClient.Compiler;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Visitor;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class VariableOperations : IVariableOperations
    {
        public VariableOperations(IFactory factory, IFormulaTextEditorOperations textEditorOperations)
        {
            Factory = factory;
            TextEditorOperations = textEditorOperations;
        }

        private IFactory Factory { get; }

        private IFormulaTextEditorOperations TextEditorOperations { get; }

        public void ChangeVariableField(ColumnVariable variable, OutputFieldNode field)
        {
            var navigationHost = variable.Editor.Navigation.Host;
            // The column index comes from the navigation host, and the variable stores it together
            // with the field.
            var columnIndex = navigationHost.GetFieldIndex(field);
            variable.SetField(field, columnIndex);
            // Invalidation targets the host's focused editor, not the variable's own editor.
            var editor = navigationHost.FocusedEditor;
            InvalidateAtlasFormula(editor);
        }

        public void SetVariableFormat(CustomFormat customFormat, string customFormatText)
        {
            Variable variable = customFormat.Variable;
            // The format is applied before invalidation, so the rebuilt formula includes it.
            customFormat.SetFormat(customFormatText);
            InvalidateAtlasFormula(variable.Editor);
        }

        public void SetOperatorValue(ColumnVariable variable, TextOperator newOperator)
        {
            variable.SetOperator(newOperator);
            FormulaTextEditor editor = variable.Editor;
            InvalidateAtlasFormula(editor);
        }

        private void InvalidateAtlasFormula(FormulaTextEditor editor)
        {
            TextEditorOperations.InvalidateAtlasFormula(editor);
        }

        public Variable CreateVariable(FormulaTextEditor editor, VisitorToken token, string text, IAtlasFormulaOperations atlasFormulaOperations)
        {
            var navigationHost = editor.Navigation.Host;
            Variable variable = null;
            // The format is empty when the token has none, and it is applied at the end to either
            // kind of variable.
            var format = token.HasFormat ? token.GetFormatText(text) : "";
            if (token.IsNested)
            {
                var expression = token.GetNestedExpression(text);
                var newEditor = Factory.CreateEditor(editor.Navigation, editor, EditorSyntax.NestedValueFormula);
                // The sub-expression text is loaded into the new editor through the formula
                // operations passed in, using the nested formula syntax.
                atlasFormulaOperations.LoadEditorAtlasFormula(newEditor, expression, EditorSyntax.NestedValueFormula);
                variable = Factory.CreateEditorVariable(editor, newEditor);
            }
            else
            {
                ColumnVariableType variableType;
                TextOperator op;
                int columnIndex;

                if (token.IsVariable)
                {
                    variableType = ColumnVariableType.Variable;

                    ColumnVariableNode columnVariableNode = token.Variable;
                    // Operator "@" maps to Label, as FormulaTextEditor writes it, and any other operator to Value.
                    op = columnVariableNode.Op == "@" ? TextOperator.Label : TextOperator.Value;
                    columnIndex = columnVariableNode.ColumnIndex;
                }
                else if (token.IsColumn)
                {
                    variableType = ColumnVariableType.Column;

                    op = TextOperator.Value;
                    columnIndex = token.Column.ColumnIndex;
                }
                else
                {
                    // A token that is neither nested, a variable nor a column is rejected.
                    throw new System.Exception("Unsupported token type");
                }

                // Both variable and column tokens are bound to the host's field at the token's
                // column index.
                var fieldView = navigationHost.GetField(columnIndex);
                var newVariable = Factory.CreateColumnVariable(editor, fieldView, columnIndex);
                newVariable.Operator = op;
                newVariable.VariableType = variableType;
                variable = newVariable;
            }
            variable.Formatting.SetFormat(format);
            return variable;
        }
    }
}
