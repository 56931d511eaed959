/*
 * A Wizard subtype that adds no members of its own.
 */
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
	public class QueryPaneWizard : Wizard
	{
	}
}
