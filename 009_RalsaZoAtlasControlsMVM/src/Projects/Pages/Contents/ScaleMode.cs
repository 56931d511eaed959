/*
 * Scaling of page content: fit to page, fit to width or normal.
 */
namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
	public enum ScaleMode
	{
		FitToPage,
		FitToWidth,
		Normal
	}
}
