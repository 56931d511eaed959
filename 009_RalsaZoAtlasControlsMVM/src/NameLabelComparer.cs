/*
 * Orders NameLabelBase items for non-generic sorting by display label, or by system name when the
 * application state shows system names. State must be set before Compare is called.
 */
using System.Collections;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class NameLabelComparer : IComparer
    {
        public ApplicationState State { get; set; }
        /// <summary>
        /// Both arguments must be NameLabelBase, or the cast throws.
        /// </summary>
        public int Compare(object x, object y)
        {
            NameLabelBase xName = (NameLabelBase)x;
            NameLabelBase yName = (NameLabelBase)y;
            if (!this.State.IsShowSystemNames)
            {
                return xName.Label.CompareTo(yName.Label);
            }
            else
            {
                return xName.Name.CompareTo(yName.Name);
            }
        }
    }
}
