/*
 * Icon kinds for documentation links, from web pages and videos to social sites.
 */
namespace RalsaZo.Atlas.Controls.MVM.Common
{
	public enum DocumentationIcon
	{
		Web,
		Video,
		Yammer,
		YouTube,
		LinkedIn,
		Facebook
	}
}
