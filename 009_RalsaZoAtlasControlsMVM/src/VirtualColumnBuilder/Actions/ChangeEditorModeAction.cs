/*
 * Immutable message carrying the editor mode to switch to, fixed at construction.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Actions
{
    using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor;

    public class ChangeEditorModeAction : AppActionBase
    {
        public EditorMode Mode { get; }
        public ChangeEditorModeAction(EditorMode value)
        {
            this.Mode = value;
        }
    }
}
