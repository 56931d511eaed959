/*
 * Implements LookupItemSource with an empty iterator; the private constructor means instances come
 * only through Sample.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.Common.Lookup
{
    /// <summary>
    /// A LookupItemSource that yields no items.
    /// </summary>
    public class NullLookupItemSource : LookupItemSource
    {
        private NullLookupItemSource()
        {
        }

        IEnumerable<LookupItemViewModel> LookupItemSource.GetItems()
        {
            yield break;
        }

        /// <summary>
        /// Returns a new instance on each read; instances hold no state.
        /// </summary>
        public static NullLookupItemSource Sample => new NullLookupItemSource();
    }
}
