/*
 * Holds the source and target positions, the drag channel name and both data contexts of a
 * drag-and-drop move. ToString shows it as "From (Channel) => To", for example "2 (rows) => 5".
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class DragMoveParameter2
    {
        public int From { get; set; }
        public int To { get; set; }
        public string DragChannel { get; set; }
        public Object DragSourceDataContext { get; set; }
        public Object DropTargetDataContext { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1}) => {2}", From, DragChannel, To);
        }
    }
}
