/*
 * Project kinds: device targets, drilldown, dashboard and content, plus two text and two CSV
 * variants.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    public enum ProjectType
    {
        Desktop,

        Tablet,

        Phone,

        Sidebar,

        Drilldown,

        Dashboard,

        Content,

        Txt1,

        Txt2,

        Csv1,

        Csv2
    }
}
