/*
 * Low-level operations on a FormulaTextEditor: setting its text and syntax, moving between parent,
 * nested and active editors, and inserting text, parentheses, fields or nested expressions at the
 * selection.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Selection;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public interface IFormulaTextEditorOperations
    {
        void SetEditorText(FormulaTextEditor editor, string text, bool isCheckSyntax);
        void SetEditorSyntax(FormulaTextEditor editor, EditorSyntax syntax);
        void SetActiveEditor(FormulaTextEditor editor);
        void NavigateToParentEditor(FormulaTextEditor editor);
        void ActivateEditor(FormulaTextEditor editor);
        void InvalidateAtlasFormula(FormulaTextEditor editor);
        void EditNestedEditor(EditorVariable editorVariable);
        void SetTextAndOptimizeVariables(FormulaTextEditor editor, string editorText);
        void InsertSurroundingParenthesis(FormulaTextEditor editor);
        void InsertTextIntoSelection(FormulaTextEditor editor, string text);
        /// <summary>
        /// Takes the editor as FormulaEditorBase rather than FormulaTextEditor, so it accepts any
        /// editor of that base type.
        /// </summary>
        void InsertFieldInSelection(FormulaEditorBase editor, OutputFieldNodeView field);
        /// <summary>
        /// The only member here that returns a value; it takes both a base editor and a text
        /// editor, together with a SelectionText and a column index.
        /// </summary>
        int InsertFieldAtEditorSelection(FormulaEditorBase editor, FormulaTextEditor textEditor,
            SelectionText selectionText, int columnIndex);
        void InsertNestedExpression(FormulaTextEditor editor);
    }
}
