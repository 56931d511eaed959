/*
 * Copies the selected part of a formula editor together with all of the editor's variables. Pastes
 * into an editor of the same syntax by appending those variables and renumbering placeholders past
 * the variables already there.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Selection;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class CopyPasteOperations
    {
        public CopyPasteOperations(IDataOperations dataOperations, IFormulaTextEditorOperations textEditorOperations)
        {
            DataOperations = dataOperations;
            TextEditorOperations = textEditorOperations;
        }

        private IDataOperations DataOperations { get; }

        private IFormulaTextEditorOperations TextEditorOperations { get; }

        public CopyData Copy(FormulaTextEditor editor)
        {
            SelectionRange rawSelection = editor.View.GetSelectionRange();
            SelectionText rawSelectionText = SelectionText.Create(editor.Text, rawSelection);

            string rawSelectionTextContent = rawSelectionText.Text;
            var editorData = DataOperations.GetEditorData(editor);
            // Only the text is cut down to the selection; the variable list stays whole, so the
            // placeholders keep pointing at the right entries.
            editorData.Text = rawSelectionTextContent;
            return new CopyData(editorData) { Data = editorData };
        }

        public void Paste(FormulaTextEditor editor, CopyData data)
        {
            var editorData = data.Data;

            // Data from an editor of another syntax is ignored without any message.
            if (editorData.Syntax != editor.Syntax)
            {
                return;
            }

            // Read before loading, because LoadEditorVariables appends and raises the count; with
            // 3 existing variables, a copied [[1]] becomes [[4]].
            int variableIndexOffset = editor.Variables.Count;

            DataOperations.LoadEditorVariables(editor, editorData);

            var formattedText =
                EditorFormula.Replace(
                    editorData.Text,
                    // transform the text for the given variable
                    match => string.Format("[[{0}]]", match.VariableIndex + variableIndexOffset));

            SelectionText rawSelectionText = SelectionText.Create(editor.Text, editor.View.GetSelectionRange());

            var newString = rawSelectionText.Prefix + formattedText + rawSelectionText.Postfix;

            TextEditorOperations.SetTextAndOptimizeVariables(editor, newString);
            // The cursor lands right after the pasted text, in front of the postfix.
            int cursorPos = newString.Length - rawSelectionText.Postfix.Length;
            editor.View.SetSelection(new SelectionRange(cursorPos, cursorPos));
        }

        public void PasteText(FormulaTextEditor editor, string text)
        {
            TextEditorOperations.InsertTextIntoSelection(editor, text);
        }
    }
}
