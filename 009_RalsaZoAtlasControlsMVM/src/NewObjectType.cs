/*
 * Enumerates the six kinds of new object, from Balance to Summary.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM
{
	public enum NewObjectType
	{
		Balance,
		Table,
		Lookup,
		Field,
		List,
		Summary
	}
}
