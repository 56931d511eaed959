/*
 * An inspector that exposes only a read-only display title.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IStyleInspector
	{
		string Title { get; }
	}
}
