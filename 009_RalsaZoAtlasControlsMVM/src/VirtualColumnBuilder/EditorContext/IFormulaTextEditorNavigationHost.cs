/*
 * Navigation host for formula editors. It exposes the available fields, converts a column index to
 * its output field and back, tracks the focused editor, and invalidates the formula.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using System.Collections.ObjectModel;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.EditorContext
{
	public interface IFormulaTextEditorNavigationHost
	{
		ObservableCollection<OutputFieldNodeView> AvailableFields { get; }

		OutputFieldNode GetField(int columnIndex);

		int GetFieldIndex(OutputFieldNode field);

		FormulaTextEditor FocusedEditor { get; set; }

		void InvalidateAtlasFormula();
	}
}
