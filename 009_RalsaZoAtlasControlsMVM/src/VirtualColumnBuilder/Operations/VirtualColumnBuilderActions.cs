/*
 * Routes builder actions and user commands for the calculated-column builder to the text-editor,
 * copy-paste, variable, mode and formula-loading services passed to its constructor. Handle sends
 * initialize and mode-change actions straight to their handlers. Every other action goes to
 * HandleFormulaEditorAction, which requires the builder's current editor to be a
 * FormulaEditorBase. Nearly every command that changes formula content ends by clearing the error
 * text on the builder returned by Factory.GetVirtualColumnBuilder, so a stale syntax message
 * disappears once the user edits. LoadAtlasFormula is the one path that sets the error instead,
 * copying it from the editor after a formula is parsed in.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class VirtualColumnBuilderActions : IVirtualColumnBuilderActions
    {
        public VirtualColumnBuilderActions(
            IFactory factory,
            IFormulaTextEditorOperations textEditorOperations,
            CopyPasteOperations copyPasteOperations,
            IVariableOperations variableOperations,
            IVirtualColumnOperations virtualColumnOperations,
            IAtlasFormulaOperations atlasFormulaOperations)
        {
            this.Factory = factory;
            TextEditorOperations = textEditorOperations;
            this.CopyPasteOperations = copyPasteOperations;
            this.VariableOperations = variableOperations;
            this.VirtualColumnOperations = virtualColumnOperations;
            this.AtlasFormulaOperations = atlasFormulaOperations;
        }

        private IFactory Factory { get; }
        private IVariableOperations VariableOperations { get; }
        private CopyPasteOperations CopyPasteOperations { get; }
        private IVirtualColumnOperations VirtualColumnOperations { get; }
        private IAtlasFormulaOperations AtlasFormulaOperations { get; set; }
        private IFormulaTextEditorOperations TextEditorOperations { get; }

        public void Handle(FormulaBuilder.VirtualColumnBuilderController builder, Actions.AppActionBase action)
        {
            // Actions with no or custom target
            if (action is Actions.InitializeAction)
            {
                Initialize(builder);
                return;
            }
            // This is checked before the editor type test, so a mode change also works when the
            // current editor is a rank, managed or other non-formula editor.
            if (action is Actions.ChangeEditorModeAction modeAction)
            {
                ChangeBuilderMode(builder, modeAction.Mode);
                return;
            }

            // Actions with target IFormulaEditor
            if (builder.Editor is FormulaBuilder.FormulaEditorBase formulaEditor)
            {
                HandleFormulaEditorAction(builder, action, formulaEditor);
                return;
            }
            // Any action other than initialize or mode change ends here when the builder's editor
            // is not a FormulaEditorBase.
            throw new System.NotSupportedException($"Unsupported action for editor type {builder.Editor.GetType().Name}");
        }

        private void HandleFormulaEditorAction(FormulaBuilder.VirtualColumnBuilderController builder, Actions.AppActionBase action, FormulaBuilder.FormulaEditorBase formulaEditor)
        {
            if (action is Actions.ChangeTextAction changeTextAction)
            {
                var text = changeTextAction.Text;
                var editorId = changeTextAction.EditorId;
                // FindEditor searches the root editors and all nested ones by Id. Because it uses
                // First, it throws InvalidOperationException when no editor has that Id.
                var editor = formulaEditor.FindEditor(editorId);
                ChangeEditorText(editor, text);
                return;
            }

            if (action is Actions.LoadAtlasFormulaAction loadFormulaAction)
            {
                LoadAtlasFormula(builder, action.Cast<Actions.LoadAtlasFormulaAction>().Formula);
                return;
            }

            if (action is Actions.LoadFieldsAction loadFieldsAction)
            {
                LoadFields(builder, action.Cast<Actions.LoadFieldsAction>().Fields);
                return;
            }

            if (action is Actions.AddFieldAction addFieldAction)
            {
                var transferInfo = action.Cast<Actions.AddFieldAction>();
                var sourceEditor = formulaEditor.FindEditor(transferInfo.EditorId);
                // The field goes into the editor named by the action's EditorId, and SelectionText
                // and ColumnIndex are passed through unchanged. Unlike the other branches, this
                // one does not clear errors.
                TextEditorOperations.InsertFieldAtEditorSelection(formulaEditor, sourceEditor, transferInfo.SelectionText, transferInfo.ColumnIndex);
                return;
            }
            throw new System.NotSupportedException("Unsupported action");
        }

        public System.Collections.Generic.IList<FormulaBuilder.OutputFieldNodeView> GetAvailableFields(Editor.FormulaTextEditor editor)
        {
            // When the navigation host is a FormulaEditorBase, this is the builder's
            // AvailableFields collection.
            return editor.Navigation.Host.AvailableFields;
        }

        public void SetBuilderVirtualColumnModes(FormulaBuilder.VirtualColumnBuilderController builder, bool isManagedColumnSupported)
        {
            // Replaces the whole mode list, and the flag decides whether the managed column mode
            // is offered.
            builder.Modes = Editor.EditorModeViewModel.VirtualColumnValues(isManagedColumnSupported);
        }

        public void InsertFunctionCommand(Editor.FormulaTextEditor editor)
        {
            // The dialog parameter is created before the view model so the insert callback can
            // close its own dialog through it.
            var para = ShowDialogParameter.CreatePaneModal(null);
            var viewModel = this.Factory.FunctionEditor(function =>
            {
                // Runs when the user picks a function: its usage text is inserted at the editor
                // selection, the dialog closes and errors are cleared.
                TextEditorOperations.InsertTextIntoSelection(editor, function);
                para.Close();
                ResetBuilderErrors();
            });
            para.SetViewModel(viewModel);
            this.Factory.ShowDialog(para);
        }

        public void CheckEditorSyntax(Editor.FormulaTextEditor rootEditor)
        {
            // Syntax is checked by rebuilding the formula text from the root editor's host and
            // loading it back into the builder, which sets Error from the parsed editor. The host
            // must be a FormulaEditorBase, otherwise the cast throws.
            var builder = this.Factory.GetVirtualColumnBuilder();
            var atlasFormula = ((FormulaBuilder.FormulaEditorBase)rootEditor.Navigation.Host).GetAtlasFormula();
            LoadAtlasFormula(builder, atlasFormula);
        }

        public void SurroundEditorTextWithQuotes(Editor.FormulaTextEditor editor)
        {
            // For example, text abc becomes 'abc'. Going through ChangeEditorText sets it as plain
            // text and clears errors.
            ChangeEditorText(editor, "'" + editor.Text + "'");
        }

        /* Virtual Column Builder Action handlers */

        public void LoadFields(FormulaBuilder.VirtualColumnBuilderController builder, System.Collections.Generic.IEnumerable<FormulaBuilder.OutputFieldNode> fields)
        {
            builder.LoadFields(fields);
            ResetBuilderErrors();
        }

        public void LoadAtlasFormula(FormulaBuilder.VirtualColumnBuilderController builder, string atlasFormula)
        {
            AtlasFormulaOperations.LoadAtlasFormula(builder, atlasFormula);

            // refresh builder error
            builder.Error = builder.Editor.GetError();
        }

        /// <summary>
        /// Undo and Redo here only clear the error text; nothing in them changes editor content.
        /// </summary>
        public void Undo()
        {
            ResetBuilderErrors();
        }

        public void Redo()
        {
            ResetBuilderErrors();
        }

        public void ChangeEditorText(Editor.FormulaTextEditor editor, string text)
        {
            // Every text set through this method uses isCheckSyntax: true, including the quoted
            // text from SurroundEditorTextWithQuotes.
            TextEditorOperations.SetEditorText(editor, text, isCheckSyntax: true);
            ResetBuilderErrors();
        }

        public void InsertNestedExpression(Editor.FormulaTextEditor editor)
        {
            TextEditorOperations.InsertNestedExpression(editor);
            ResetBuilderErrors();
        }

        public void InsertTextIntoSelection(Editor.FormulaTextEditor editor, string text)
        {
            TextEditorOperations.InsertTextIntoSelection(editor, text);
            ResetBuilderErrors();
        }

        public void InsertSurroundingParenthesis(Editor.FormulaTextEditor editor)
        {
            TextEditorOperations.InsertSurroundingParenthesis(editor);
            ResetBuilderErrors();
        }

        public void InsertFieldInSelection(FormulaBuilder.OutputFieldNodeView field)
        {
            // The field is routed by the type of editor on the field's builder, and a numeric
            // editor takes it as its selected column instead of inserting text. Other editor types
            // throw before errors are cleared.
            if (field.Builder.Editor is FormulaBuilder.FormulaEditorBase formulaEditor)
            {
                TextEditorOperations.InsertFieldInSelection(formulaEditor, field);
            }
            else if (field.Builder.Editor is FormulaBuilder.NumericFieldEditor numericFieldEditor)
            {
                NumericEditor_InsertFieldInSelection(numericFieldEditor, field);
            }
            else
            {
                throw new System.NotSupportedException($"Unsupported action for editor type {field.Builder.Editor.GetType().Name}");
            }
            ResetBuilderErrors();
        }

        private void NumericEditor_InsertFieldInSelection(FormulaBuilder.NumericFieldEditor editor, FormulaBuilder.OutputFieldNodeView field)
        {
            editor.SelectedColumn = field.Field;
        }

        /// <summary>
        /// Activation and Copy leave editor content as it is, so neither clears errors.
        /// </summary>
        public void ActivateEditor(Editor.FormulaTextEditor editor)
        {
            TextEditorOperations.ActivateEditor(editor);
        }

        public void ChangeVariableField(Variables.ColumnVariable variable, FormulaBuilder.OutputFieldNode field)
        {
            VariableOperations.ChangeVariableField(variable, field);
            ResetBuilderErrors();
        }

        public void SetVariableFormat(Variables.CustomFormat customFormat, string value)
        {
            VariableOperations.SetVariableFormat(customFormat, value);
            ResetBuilderErrors();
        }

        public void SetOperatorValue(Variables.ColumnVariable variable, Variables.TextOperator value)
        {
            VariableOperations.SetOperatorValue(variable, value);
            ResetBuilderErrors();
        }

        public void EditNestedEditor(Variables.EditorVariable editorVariable)
        {
            TextEditorOperations.EditNestedEditor(editorVariable);
            ResetBuilderErrors();
        }

        public void NavigateToParentEditor(Editor.FormulaTextEditor editor)
        {
            TextEditorOperations.NavigateToParentEditor(editor);
            ResetBuilderErrors();
        }

        public CopyData Copy(Editor.FormulaTextEditor editor)
        {
            return CopyPasteOperations.Copy(editor);
        }

        public void Paste(Editor.FormulaTextEditor editor, CopyData data)
        {
            CopyPasteOperations.Paste(editor, data);
            ResetBuilderErrors();
        }

        public void PasteText(Editor.FormulaTextEditor editor, string text)
        {
            CopyPasteOperations.PasteText(editor, text);
            ResetBuilderErrors();
        }

        /* Virtual Column Builder Action handlers */

        public void ChangeBuilderMode(FormulaBuilder.VirtualColumnBuilderController builder, Editor.EditorMode value)
        {
            VirtualColumnOperations.ChangeBuilderMode(builder, value);
            ResetBuilderErrors();
        }

        public void Initialize(FormulaBuilder.VirtualColumnBuilderController builder)
        {
            // A new builder starts as an empty quoted text formula. LoadAtlasFormula sets Error
            // from the parsed editor, and the reset that follows clears the error on the factory's
            // builder.
            LoadAtlasFormula(builder, "''");
            ResetBuilderErrors();
        }

        public void LoadNumericColumn(FormulaBuilder.VirtualColumnBuilderController builder, Editor.EditorMode mode, FormulaBuilder.OutputFieldNode numericField)
        {
            // The mode change runs first because it replaces builder.Editor. The cast then needs a
            // mode whose editor is a NumericFieldEditor, otherwise it throws InvalidCastException.
            ChangeBuilderMode(builder, mode);
            ((FormulaBuilder.NumericFieldEditor)builder.Editor).SelectedColumn = numericField;
            ResetBuilderErrors();
        }

        private void ResetBuilderErrors()
        {
            // Clears the error on the builder from the factory, not on a builder passed in, and
            // sets an empty string rather than null.
            this.Factory.GetVirtualColumnBuilder().Error = "";
        }
    }
}
