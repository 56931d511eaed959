/*
 * Supplies lookup item view models on demand through GetItems.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Common.Lookup
{
	public interface LookupItemSource
	{
		IEnumerable<LookupItemViewModel> GetItems();
	}
}
