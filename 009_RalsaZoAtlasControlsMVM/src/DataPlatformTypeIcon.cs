/*
 * Kinds of data platform used to choose an icon, plus Unknown and Cache.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public enum DataPlatformTypeIcon
	{
		Ax, OData, Unknown, Cache
	}
}
