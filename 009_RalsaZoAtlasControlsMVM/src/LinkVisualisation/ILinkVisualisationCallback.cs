/*
 * Supplies the link builder view models for the link visualisation.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.LinkVisualisation
{
	public interface ILinkVisualisationCallback
	{
		List<Wizards.FieldSelector.LinkBuilderViewModel> GetLinkBuilders();
	}
}
