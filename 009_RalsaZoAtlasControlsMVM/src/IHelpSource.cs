/*
 * Exposes one read-only help view model for views to bind to.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IHelpSource
	{
		Common.HelpViewModel Help { get; }
	}
}
