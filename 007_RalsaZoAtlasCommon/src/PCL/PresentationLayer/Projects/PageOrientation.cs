/*
 * Page orientation for a project: horizontal or vertical.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    public enum PageOrientation
    {
        Horizontal,

        Vertical
    }
}
