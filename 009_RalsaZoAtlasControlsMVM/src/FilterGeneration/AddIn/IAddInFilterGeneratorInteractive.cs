/*
 * Extends the add-in filter generator with two interactive steps: previewing a set of filter
 * layouts for a query, and picking an anchor for a target layout. The existing layouts and two
 * flags for whole-row or whole-column highlighting are passed with the pick.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration;
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.FilterGeneration.AddIn
{
	public interface IAddInFilterGeneratorInteractive : IAddInFilterGenerator
	{
		void Preview(FilterGeneratorQueryInfo queryInfo, IList<IFilterLayout> layouts);
		PickAnchorResult PickAnchor(string title, FilterGeneratorQueryInfo queryInfo, IFilterLayout targetLayout, IList<IFilterLayout> existingLayouts, bool highlightEntireRow, bool highlightEntireColumn);
	}
}
