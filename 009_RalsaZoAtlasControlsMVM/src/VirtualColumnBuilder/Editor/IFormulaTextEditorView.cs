/*
 * Lets the model read and set the text selection range of a formula editor view.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Selection;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor
{
	public interface IFormulaTextEditorView
	{
		SelectionRange GetSelectionRange();
		void SetSelection(SelectionRange range);
	}
}
