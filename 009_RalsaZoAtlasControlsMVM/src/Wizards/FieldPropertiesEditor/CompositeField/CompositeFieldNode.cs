/*
 * Groups several field editors under one label as tabs. The group counts as missing when any tab
 * is missing, and it shows the help of the active tab. Because Help is derived from the active
 * index, a change of tab also raises a change notification for Help.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField
{
    public class CompositeFieldNode : EditFieldNodeBase
    {
        #region Public Properties

        private string InternalLabel { get; set; }

        public override string Label { get { return InternalLabel; } }

        public override bool IsMissing { get { return Items.Any(field => field.IsMissing); } }

        private int _activeTabIndex;
        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set
            {
                // Set returns true only when the value actually changes, so Help is re-notified
                // only on a real tab switch.
                if (Set(() => ActiveTabIndex, ref _activeTabIndex, value))
                {
                    RaisePropertyChanged(() => Help);
                }
            }
        }

        public List<EditFieldNodeBase> Items { get; set; }

        public override HelpViewModel Help
        {
            get
            {
                // An out-of-range index, such as -1 when no tab is selected, gives empty help. A
                // null item or null help also falls back to empty.
                if (ActiveTabIndex >= 0 && ActiveTabIndex < Items.Count)
                {
                    return ((IHelpSource)Items[ActiveTabIndex])?.Help ?? HelpViewModel.Empty;
                }
                return HelpViewModel.Empty;
            }
        }
        #endregion

        public CompositeFieldNode(string label, params EditFieldNodeBase[] items)
        {
            this.InternalLabel = label;
            this.Items = new List<EditFieldNodeBase>(items);
        }

        /// <summary>
        /// Returns the index of the first item of the given type. For example, with items [A, B]
        /// where only B matches, the result is 1; when no item matches, defaultIndex is returned.
        /// </summary>
        public int GetTabIndex<TEditorType>(int defaultIndex)
            where TEditorType: EditFieldNodeBase
        {
            var tab =
                Items.OfType<TEditorType>().
                    FirstOrDefault();

            if (tab != null)
            {
                return Items.IndexOf(tab);
            }

            return defaultIndex;
        } 
    }
}
