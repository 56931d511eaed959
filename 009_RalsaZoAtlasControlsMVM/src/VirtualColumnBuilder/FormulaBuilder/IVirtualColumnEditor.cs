/*
 * Contract for an editor that reacts when the editor mode switches from one EditorMode to another
 * and reports its current error text.
 */
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Selection;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public interface IVirtualColumnEditor
    {
        void OnEditorModeChanged(EditorMode oldMode, EditorMode newMode);
        string GetError();
    }
}
