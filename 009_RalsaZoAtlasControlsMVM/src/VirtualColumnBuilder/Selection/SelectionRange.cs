/*
 * A character range in editor text whose End is one past the last selected character, so (2, 5)
 * has Length 3; Text can carry the selected string.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Selection
{
    public class SelectionRange
    {
        public int Start { get; }
        public int End { get; }

        public int Length
        {
            get { return End - Start; }
        }

        public string Text { get; set; }

        public SelectionRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", Start, End);
        }
    }
}
