/*
 * Wizard step that exposes its content as a filter selector, which is null when the content is
 * another type.
 */
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.FilterSelector;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
	public class FilterWizardItem : QueryWizardItem
	{
		public FilterWizardItem(Wizard wizard)
		  : base(wizard)
		{ }

		public FilterSelectorViewModel FilterSelector
		{
			get
			{
				return Content as FilterSelectorViewModel;
			}
		}
	}
}
