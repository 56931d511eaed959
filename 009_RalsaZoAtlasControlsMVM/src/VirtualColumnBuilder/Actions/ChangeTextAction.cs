/*
 * Immutable message pairing an editor Id with the new text for that editor.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Actions
{
    public class ChangeTextAction : AppActionBase
    {
        public string EditorId { get; }
        public string Text { get; }
        public ChangeTextAction(string editorId, string text)
        {
            this.EditorId = editorId;
            this.Text = text;
        }
    }
}
