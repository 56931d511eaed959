/*
 * Gives rank and managed column editors a shared base that ignores mode changes and whose GetError
 * always returns null.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public abstract class CommonVirtualColumnEditor : IVirtualColumnEditor
    {
        public void OnEditorModeChanged(Editor.EditorMode oldMode, Editor.EditorMode newMode)
        {
            // Do nothing
        }

        public string GetError()
        {
            return null;
        }
    }

    public class RankColumnEditor : CommonVirtualColumnEditor
    {
    }

    public class ManagedColumnEditor : CommonVirtualColumnEditor
    {
    }
}
