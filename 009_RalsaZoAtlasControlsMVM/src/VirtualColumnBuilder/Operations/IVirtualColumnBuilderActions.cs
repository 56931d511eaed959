/*
 * Top-level action surface of the calculated-column builder: loading fields and formulas, undo and
 * redo, copy and paste, mode changes, syntax checks, and every editor insertion or navigation.
 * Many members share signatures with the narrower operation interfaces, such as
 * InsertTextIntoSelection, LoadAtlasFormula and ChangeBuilderMode. Most calls name the editor or
 * builder they act on. Undo and Redo take no argument, so the history they work on is whatever the
 * implementing object holds.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Actions;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public interface IVirtualColumnBuilderActions
    {
        void LoadFields(VirtualColumnBuilderController builder, IEnumerable<OutputFieldNode> fields);
        void LoadAtlasFormula(VirtualColumnBuilderController builder, string atlasFormula);
        void ChangeEditorText(FormulaTextEditor editor, string text);
        void Undo();
        void Redo();
        void InsertNestedExpression(FormulaTextEditor editor);
        void InsertTextIntoSelection(FormulaTextEditor editor, string text);
        void InsertSurroundingParenthesis(FormulaTextEditor editor);
        /// <summary>
        /// Unlike IFormulaTextEditorOperations.InsertFieldInSelection, this takes no editor
        /// argument.
        /// </summary>
        void InsertFieldInSelection(OutputFieldNodeView field);
        void ActivateEditor(FormulaTextEditor editor);
        void ChangeVariableField(ColumnVariable variable, OutputFieldNode field);
        void SetVariableFormat(CustomFormat customFormat, string value);
        void SetOperatorValue(ColumnVariable variable, TextOperator value);
        void EditNestedEditor(EditorVariable editorVariable);
        void NavigateToParentEditor(FormulaTextEditor editor);
        /// <summary>
        /// Copy returns a CopyData that Paste takes back, so the pair moves content between
        /// editors; PasteText takes a plain string instead.
        /// </summary>
        CopyData Copy(FormulaTextEditor editor);
        void Paste(FormulaTextEditor editor, CopyData data);
        void PasteText(FormulaTextEditor editor, string text);
        void ChangeBuilderMode(VirtualColumnBuilderController builder, EditorMode value);
        void Initialize(VirtualColumnBuilderController builder);
        void LoadNumericColumn(VirtualColumnBuilderController builder, EditorMode mode, OutputFieldNode numericField);
        void Handle(VirtualColumnBuilderController builder, AppActionBase action);
        IList<OutputFieldNodeView> GetAvailableFields(FormulaTextEditor editor);
        void SetBuilderVirtualColumnModes(VirtualColumnBuilderController builder, bool isManagedColumnSupported);
        void InsertFunctionCommand(FormulaTextEditor editor);
        void CheckEditorSyntax(FormulaTextEditor rootEditor);
        void SurroundEditorTextWithQuotes(FormulaTextEditor editor);
    }
}
