/*
 * Keeps each column's ColumnIndex equal to its position in the list. Inserts (Add goes through
 * InsertItem), removals and replacements each renumber the columns they affect.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public class ColumnCollection : Collection<Column>
    {
        public ColumnCollection()
        {
        }

        public ColumnCollection(IEnumerable<Column> list)
        {
            foreach (Column col in list)
            {
                Add(col);
            }
        }

        protected override void InsertItem(int index, Column item)
        {
            item.ColumnIndex = index;
            base.InsertItem(index, item);
            // Only the columns after the insert point shift. Inserting at 1 into A0, B1, C2 gives
            // the new item 1, then B becomes 2 and C becomes 3.
            UpdateColumnIndex(++index);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            UpdateColumnIndex(index);
        }

        protected override void SetItem(int index, Column item)
        {
            item.ColumnIndex = index;
            base.SetItem(index, item);
        }

        private void UpdateColumnIndex(int index)
        {
            for (int i = index; i < Count; i++)
            {
                this[i].ColumnIndex = i;
            }
        }
    }
}
