namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    /// <summary>
    /// Desktop is zero and therefore the default project type.
    /// </summary>
    public enum ProjectType
    {
        Desktop,

        Tablet,

        Phone,

        Sidebar
    }
}
