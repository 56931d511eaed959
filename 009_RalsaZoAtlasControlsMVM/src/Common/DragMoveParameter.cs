/*
 * Pairs a From and a To integer so they travel as one value.
 */
namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class DragMoveParameter
    {
        public int From { get; set; }
        public int To { get; set; }
    }
}
