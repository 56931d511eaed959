/*
 * Edits formula text at the cursor of a formula text editor and keeps the editor's variable list
 * in step with that text. Each insert operation splits the text around the current selection into
 * prefix, selection and postfix, builds new text, then passes it to SetTextAndOptimizeVariables.
 * That method renumbers the variables in order of appearance, sets the text, invalidates the
 * editor and its navigation host, and runs the error check. The caret is then placed after the
 * inserted content by counting the postfix length back from the end of the rebuilt text. A nested
 * sub-expression gets its own editor, which the parent text references through an editor variable
 * and which is made active once inserted.
 */
using System;
using System.Linq;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Selection;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class FormulaTextEditorOperations : IFormulaTextEditorOperations
    {
        public FormulaTextEditorOperations(IFactory factory)
        {
            Factory = factory;
        }

        private IFactory Factory { get; set; }

        /// <summary>
        /// Invalidation always runs, but the error check runs only when isCheckSyntax is true;
        /// SetTextAndOptimizeVariables always passes true.
        /// </summary>
        public void SetEditorText(FormulaTextEditor editor, string text, bool isCheckSyntax)
        {
            editor.SetText(text, true);
            InvalidateAtlasFormula(editor);
            if (isCheckSyntax)
            {
                AtlasFormulaOperations.EvaluateEditorErrors(editor);
            }
        }

        public void SetEditorSyntax(FormulaTextEditor editor, EditorSyntax syntax)
        {
            editor.Syntax = syntax;
        }

        /// <summary>
        /// Sets both the navigation's active editor and the host's focused editor, whereas
        /// ActivateEditor changes only the focus.
        /// </summary>
        public void SetActiveEditor(FormulaTextEditor editor)
        {
            editor.Navigation.ActiveEditor = editor;
            editor.Navigation.Host.FocusedEditor = editor;
        }

        /// <summary>
        /// Does nothing for a null editor or for an editor that has no parent.
        /// </summary>
        public void NavigateToParentEditor(FormulaTextEditor editor)
        {
            if (editor?.ParentEditor != null)
            {
                SetActiveEditor(editor.ParentEditor);
            }
        }

        public void ActivateEditor(FormulaTextEditor editor)
        {
            editor.Navigation.Host.FocusedEditor = editor;
        }

        public void InvalidateAtlasFormula(FormulaTextEditor editor)
        {
            editor.InvalidateAtlasFormula();
            editor.Navigation.Host.InvalidateAtlasFormula();
        }

        public void EditNestedEditor(EditorVariable editorVariable)
        {
            var nestedEditor = editorVariable.NestedEditor;
            SetActiveEditor(nestedEditor);
        }

        /// <summary>
        /// Sets text in editor, optimize (rebuild) variables
        /// </summary>
        public void SetTextAndOptimizeVariables(FormulaTextEditor editor, string editorText)
        {
            var variables = editor.Variables;
            var orderedVariables = new System.Collections.Generic.List<Variable>();
            // Each variable reference matched in the text is looked up by its old index and
            // appended to orderedVariables, and the name returned replaces the match, so variables
            // are renumbered in order of appearance. Variables the text no longer references are
            // left out of the new list.
            var optimalText = EditorFormula.Replace(editorText, match =>
            {
                var oldVariableIndex = match.VariableIndex;
                var oldVariable = variables[oldVariableIndex];
                return Variable.AddVariable(orderedVariables, oldVariable);
            });
            // The new variable list is stored before the text is set, so the invalidation and
            // syntax check in SetEditorText see names that match the list.
            editor.SetVariables(orderedVariables);
            SetEditorText(editor, optimalText, true);
        }

        public void InsertSurroundingParenthesis(FormulaTextEditor editor)
        {
            var range = editor.View.GetSelectionRange();
            var text = SelectionText.Create(editor.Text, range);
            var innerText = text.Text;
            var postfixLength = text.Postfix.Length;
            var newText = text.Prefix + "(" + innerText + ")" + text.Postfix;
            SetTextAndOptimizeVariables(editor, newText);
            // Example: text "a+b" with the caret after "a" gives prefix "a", an empty selection
            // and postfix "+b". The new text "a()+b" has length 5, so the caret goes to 5 - 2 = 3,
            // just after the closing parenthesis.
            var newPos = editor.Text.Length - postfixLength;
            editor.View.SetSelection(new SelectionRange(newPos, newPos));
        }

        public void InsertTextIntoSelection(FormulaTextEditor editor, string text)
        {
            var range = editor.View.GetSelectionRange();
            var selectionText = SelectionText.Create(editor.Text, range);
            var postfixLength = selectionText.Postfix.Length;
            var newText = selectionText.Prefix + text + selectionText.Postfix;
            SetTextAndOptimizeVariables(editor, newText);
            // Same caret rule as for parentheses: the caret ends just after the inserted text.
            var newPos = editor.Text.Length - postfixLength;
            editor.View.SetSelection(new SelectionRange(newPos, newPos));
        }

        public void InsertFieldInSelection(FormulaEditorBase editor, OutputFieldNodeView field)
        {
            // A null editor leaves everything unchanged.
            if (editor != null)
            {
                var textEditor = editor.FocusedEditor;
                var range = textEditor.View.GetSelectionRange();
                // The field's position in AvailableFields is also used as the column index of the
                // new variable.
                var columnIndex = editor.AvailableFields.IndexOf(field);
                var selectionText = SelectionText.Create(textEditor.Text, range);
                var newPos = InsertFieldAtEditorSelection(editor, textEditor, selectionText, columnIndex);
                textEditor.View.SetSelection(new SelectionRange(newPos, newPos));
            }
        }

        public int InsertFieldAtEditorSelection(FormulaEditorBase editor, FormulaTextEditor textEditor, SelectionText selectionText, int columnIndex)
        {
            var postfixLength = selectionText.Postfix.Length;
            ColumnVariableType variableType;
            // An inner text format editor references fields as Variable entries, and every formula
            // syntax references them as Column entries; any other syntax throws.
            switch (textEditor.Syntax)
            {
                case EditorSyntax.InnerTextFormat:
                    variableType = ColumnVariableType.Variable;
                    break;
                case EditorSyntax.ValueFormula:
                    variableType = ColumnVariableType.Column;
                    break;
                case EditorSyntax.NestedValueFormula:
                    variableType = ColumnVariableType.Column;
                    break;
                case EditorSyntax.RawFormula:
                    variableType = ColumnVariableType.Column;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var optimalColumnIndex = editor.AvailableFields[columnIndex].Field;
            var newVariable = Factory.CreateColumnVariable(textEditor, optimalColumnIndex, columnIndex);
            newVariable.ColumnIndex = columnIndex;
            newVariable.VariableType = variableType;
            newVariable.Operator = TextOperator.Value;
            // The variable is appended to the editor's list first so that AddVariable returns a
            // name to put in the text. The rebuild that follows then renumbers it by its position
            // in that text.
            var newVariableName = Variable.AddVariable(textEditor.Variables, newVariable);
            var newText = selectionText.Prefix + newVariableName + selectionText.Postfix;
            SetTextAndOptimizeVariables(textEditor, newText);
            // Returned as the caret position; the caller applies it to the view.
            return textEditor.Text.Length - postfixLength;
        }

        public void InsertNestedExpression(FormulaTextEditor editor)
        {
            var range = editor.View.GetSelectionRange();
            var text = SelectionText.Create(editor.Text, range);
            var postfixLength = text.Postfix.Length;
            // The nested editor is created with the current editor as its parent, which lets
            // NavigateToParentEditor return here.
            var nestedEditor = Factory.CreateEditor(editor.Navigation, editor, EditorSyntax.NestedValueFormula);
            var formulaEditor = editor.Navigation.Host as FormulaEditorBase;
            // The seed text is the nested editor's first field, but only when the host is a
            // FormulaEditorBase and that field's index is 0 or above. It is inserted through an empty
            // selection, so the text is only the variable's name; in every other case the text is
            // the constant 0.
            var firstInputField = formulaEditor != null ? nestedEditor.Fields.FirstOrDefault() : null;
            if (firstInputField != null)
            {
                var columnIndex = formulaEditor.GetFieldIndex(firstInputField);
                if (columnIndex >= 0)
                {
                    InsertFieldAtEditorSelection(formulaEditor, nestedEditor, new SelectionText("", "", ""), columnIndex);
                }
                else
                {
                    nestedEditor.SetText("0", false);
                }
            }
            else
            {
                nestedEditor.SetText("0", false);
            }

            // The parent text references the nested editor through an editor variable, which is
            // named and appended like any other variable and renumbered by the rebuild.
            var newEditorVariable = Factory.CreateEditorVariable(editor, nestedEditor);
            var newEditorVariableName = Variable.AddVariable(editor.Variables, newEditorVariable);

            var newText = text.Prefix + newEditorVariableName + text.Postfix;
            SetTextAndOptimizeVariables(editor, newText);
            var newPos = editor.Text.Length - postfixLength;
            editor.View.SetSelection(new SelectionRange(newPos, newPos));
            // The nested editor becomes active and is error-checked only after the parent text has
            // been rebuilt.
            EditNestedEditor(newEditorVariable);
            AtlasFormulaOperations.EvaluateEditorErrors(nestedEditor);
        }
    }
}
