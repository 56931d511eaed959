/*
 * The four inspector tabs: Data, Filter, Links and Style.
 */
namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public enum InspectorTab
	{
		Data,
		Filter,
		Links,
		Style,
	}
}
