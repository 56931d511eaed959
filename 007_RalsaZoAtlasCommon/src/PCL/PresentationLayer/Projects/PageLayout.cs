/*
 * Page layout choices for a project: canvas or dashboard.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    public enum PageLayout
    {
        Canvas,

        Dashboard
    }
}
