/*
 * Wizard step that exposes its content as a data source builder named TableSelector, which is null
 * when the content is another type.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
	public class TableWizardItem : QueryWizardItem
	{
		public TableWizardItem(Wizard wizard) : base(wizard)
		{
		}

		public DataSourceBuilderViewModel TableSelector
		{
			get
			{
				return Content as DataSourceBuilderViewModel;
			}
		}
	}
}
