/*
 * Pointer modes for page content: none, panning or text selection.
 */
namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
	public enum SelectionMode
	{
		None,
		Pan,
		TextSelection
	}
}
