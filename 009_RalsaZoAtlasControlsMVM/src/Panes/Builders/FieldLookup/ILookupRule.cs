/*
 * A rule reports whether it applies to a field lookup, and runs that lookup into a DataTable.
 */
using System.Data;

namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders.FieldLookup
{
	public interface ILookupRule
	{
		bool IsApply(FieldLookupViewModel context);
		DataTable RunLookup(FieldLookupViewModel context);
	}
}
