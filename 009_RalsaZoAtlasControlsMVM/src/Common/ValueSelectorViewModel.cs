/*
 * Connects a list of ValueItem objects to one selection callback. The constructor copies the list
 * and points every item's SelectCallback at OnSelected. OnSelected passes the item to the owner's
 * callback when it becomes selected, and passes null when it becomes unselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public class ValueSelectorViewModel : ViewModelBase
    {
        public IAtlasController Atlas { get; private set; }
        public IList<ValueItem> Values { get; private set; }
        public Action<ValueItem> SelectedCallback { get; set; }

        public ValueSelectorViewModel
        (
            IAtlasController atlas,
            IList<ValueItem> values,
            Action<ValueItem> selectedCallback
        )
        {
            Atlas = atlas;
            SelectedCallback = selectedCallback;

            // ToList copies the list, so later changes to the caller's list are not seen here. The
            // items themselves are shared, and any SelectCallback they already had is replaced.
            Values = values.ToList();
            foreach (var value in Values)
            {
                value.SelectCallback = OnSelected;
            } /* foreach */
        }
        private void OnSelected(ValueItem item)
        {
            bool IsUnNull(ValueItem candidate)
            {
                return candidate != null;
            }

            void MarkSelected(ValueItem selected)
            {
                SelectedCallback(selected);
            }

            void MarkUnselected()
            {
                SelectedCallback(null);
            }

            // A null item reports nothing. Nothing here clears IsSelected on the other items.
            if (IsUnNull(item))
            {
                if (item.IsSelected)
                {
                    MarkSelected(item);
                }
                else
                {
                    MarkUnselected();
                }     
            }
        }
    }
}
