/*
 * A properties editor view exposes its query properties, and the enum names three editor kinds:
 * formula, lookup and query.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.QueryPropertiesEditor
{
	public interface IQueryPropertiesEditorView
	{
		IQueryProperties Properties { get; }
	}

	public enum QueryPropertiesEditorType
	{
		Formula,
		Lookup,
		Query
	}
}
