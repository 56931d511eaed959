/*
 * Wizard step that exposes its content as a field selector, which is null when the content is
 * another type. Help refresh is inherited from QueryWizardItem.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
    public class FieldWizardItem : QueryWizardItem
    {
        public FieldWizardItem(Wizard wizard) : base(wizard)
        {
        }

        public FieldSelectorViewModel FieldSelector
        {
            get
            {
                return Content as FieldSelectorViewModel;
            }
        }
    }
}
