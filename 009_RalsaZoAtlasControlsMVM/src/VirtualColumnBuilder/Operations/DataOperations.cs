/*
 * Saves and restores formula editor contents as data objects. Loading rebuilds variables from
 * saved variable data: column variables are resolved against the host's output fields by stored
 * index, and editor variables get a newly created nested editor whose own variables are rebuilt
 * recursively before its text is set. Restored formatting is applied to each variable after it is
 * created.
 */
using System.Windows;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public class DataOperations : IDataOperations
    {
        public DataOperations(IFactory factory)
        {
            Factory = factory;
        }

        private IFactory Factory { get; set; }

        public EditorControllerData GetEditorData(FormulaTextEditor editor)
        {
            EditorControllerData editorData = editor.GetData();
            return editorData;
        }

        public void LoadEditorVariables(FormulaTextEditor editor, EditorControllerData editorData)
        {
            // Variables are appended in saved order, so each one's placeholder number is the
            // existing count plus its position; data of any other kind is skipped.
            foreach (VariableData variableData in editorData.Variables)
            {
                ColumnVariableData columnVariableData = variableData as ColumnVariableData;
                EditorVariableData editorVariableData = variableData as EditorVariableData;

                if (columnVariableData != null)
                {
                    ColumnVariable variable = LoadColumnVariableData(editor, columnVariableData);

                    editor.Variables.Add(variable);
                }
                else if (editorVariableData != null)
                {
                    EditorVariable variable = LoadEditorVariableData(editor, editorVariableData);

                    editor.Variables.Add(variable);
                }
            }
        }

        private EditorVariable LoadEditorVariableData(
            FormulaTextEditor editor,
            EditorVariableData editorVariableData)
        {
            var navigation = editor.Navigation;

            var nestedEditorData = editorVariableData.Editor;
            var syntax = editorVariableData.Editor.Syntax;

            // The nested editor shares the parent's navigation and is given the parent editor and
            // the saved syntax.
            FormulaTextEditor nestedEditor = Factory.CreateEditor(navigation, editor, syntax);

            // The nested variables are rebuilt before the text is set, so the placeholders in that
            // text have variables when it arrives.
            LoadEditorVariables(nestedEditor, nestedEditorData);
            nestedEditor.SetText(nestedEditorData.Text, false);

            var editorVariable = Factory.CreateEditorVariable(editor, nestedEditor);

            editorVariable.Formatting.Load(editorVariableData.Formatting);

            return editorVariable;
        }

        private ColumnVariable LoadColumnVariableData(FormulaTextEditor editor, ColumnVariableData columnVariableData)
        {
            int fieldIndex = columnVariableData.ColumnIndex;

            // The saved ColumnIndex is looked up in the host's fields and also passed on to the
            // new variable.
            OutputFieldNode outputField = editor.Navigation.Host.GetField(fieldIndex);

            var variable = Factory.CreateColumnVariable(editor, outputField, fieldIndex);
            variable.Load(columnVariableData, outputField, fieldIndex);

            variable.Formatting.Load(columnVariableData.Formatting);

            return variable;
        }
    }
}
