/*
 * Pairs a read and a write of editor state: GetEditorData captures an editor's
 * EditorControllerData, and LoadEditorVariables applies such data back to an editor.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.DataModels;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Operations
{
    public interface IDataOperations
    {
        EditorControllerData GetEditorData(FormulaTextEditor editor);
        void LoadEditorVariables(FormulaTextEditor editor, EditorControllerData editorData);
    }
}
