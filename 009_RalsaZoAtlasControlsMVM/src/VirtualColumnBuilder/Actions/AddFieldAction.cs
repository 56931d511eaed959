/*
 * Describes a request to insert a field into the editor with the given Id at its current
 * selection.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Actions
{
    using System;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Selection;
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

    public class AddFieldAction : AppActionBase
    {
        public AddFieldAction(Action<int> setCaretIndex, SelectionText selectionText, int columnIndex, string editorId)
        {
            this.SetCaretIndex = setCaretIndex;
            this.SelectionText = selectionText;
            this.ColumnIndex = columnIndex;
            this.EditorId = editorId;
        }
        /// <summary>
        /// Captures the editor's current text and selection, the field's position in the builder's
        /// AvailableFields (-1 if it is absent, as IList.IndexOf returns), and a callback that
        /// collapses the editor's selection to a caret at a given index.
        /// </summary>
        public static AddFieldAction Create(VirtualColumnBuilderController builder, FormulaTextEditor editor, OutputFieldNodeView field)
        {
            SelectionRange selection = editor.View.GetSelectionRange();
            return new AddFieldAction(caretIndex => editor.View.SetSelection(new SelectionRange(caretIndex, caretIndex)), SelectionText.Create(editor.Text, selection), builder.AvailableFields.IndexOf(field), editor.Id);
        }
        public Action<int> SetCaretIndex { get; set; }
        public SelectionText SelectionText { get; set; }
        public int ColumnIndex { get; set; }
        public string EditorId { get; set; }
    }
}
