/*
 * Marker for content (a file, rich text) that the host inserts into the document.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IInsertContent
	{
	}
}
