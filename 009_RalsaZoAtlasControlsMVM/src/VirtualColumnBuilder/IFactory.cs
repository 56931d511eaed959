/*
 * Central factory for the virtual column builder. It creates formula editors and their navigation,
 * column and nested-editor variables, numeric and function editors, and output field nodes and
 * views. It also hands out the builder controller, its actions service and the application state.
 * Many methods take the builder controller, so each new piece is tied to it. Two delegates
 * describe showing a dialog and reporting an error with exceptions.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.EditorContext;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FunctionEditor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;
using System;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder
{
	public interface IFactory
	{
		FormulaTextEditorNavigation CreateEditorNavigation(IFormulaTextEditorNavigationHost builder);

		/// <summary>
		/// A column variable pairs an output field node with its column index inside the given
		/// editor.
		/// </summary>
		ColumnVariable CreateColumnVariable(FormulaTextEditor editor, OutputFieldNode field,
			int columnIndex);

		/// <summary>
		/// Links a nested editor to the editor that contains it.
		/// </summary>
		EditorVariable CreateEditorVariable(FormulaTextEditor editor, FormulaTextEditor nestedEditor);

		VirtualColumnBuilderController GetVirtualColumnBuilder();
		IVirtualColumnBuilderActions Service();

		/// <summary>
		/// parentEditor lets editors nest, and editorSyntax picks the syntax of the new editor.
		/// </summary>
		FormulaTextEditor CreateEditor(FormulaTextEditorNavigation navigation,
			FormulaTextEditor parentEditor, EditorSyntax editorSyntax);

		FormulaEditor CreateTextFormulaEditor(VirtualColumnBuilderController builder);
		NumericFieldEditor RunningBalanceEditor(VirtualColumnBuilderController builder);
		NumericFieldEditor PercentageEditor(VirtualColumnBuilderController builder);
		FunctionEditorViewModel FunctionEditor(Action<string> insertCallback);
		void ShowDialog(ShowDialogParameter parameter);
		OutputFieldNodeView CreateOutputFieldNodeView(VirtualColumnBuilderController builder, OutputFieldNode field);
		OutputFieldNode CreateOutputFieldNode(string name, string label, bool isNumeric);
		ApplicationState ApplicationState();
	}

	public delegate void ShowDialogDelegate(ShowDialogParameter parameter);

	public delegate void ShowErrorMessageDelegate(string message, params Exception[] exceptions);
}
