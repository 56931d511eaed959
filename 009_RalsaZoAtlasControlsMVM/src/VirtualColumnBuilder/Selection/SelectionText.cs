/*
 * Splits editor text around a selection into prefix, selected text and postfix.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Selection
{
    public class SelectionText
    {
        public static SelectionText Create(string text, SelectionRange selection)
        {
            // For "abcdef" with range (2, 4) this gives "ab", "cd" and "ef". An End at or past the
            // text length yields an empty postfix, and out-of-range bounds make Substring throw.
            return new SelectionText(text.Substring(0, selection.Start), text.Substring(selection.Start, selection.Length), selection.End < text.Length ? text.Substring(selection.End) : string.Empty);
        }

        public string Prefix { get; }

        public string Postfix { get; }

        public string Text { get; set; }

        public SelectionText(string prefix, string text, string postfix)
        {
            this.Prefix = prefix;
            this.Postfix = postfix;
            this.Text = text;
        }

        public override string ToString()
        {
            return "(" + this.Prefix + ") - (" + this.Text + ") - (" + this.Postfix + ")";
        }
    }
}
