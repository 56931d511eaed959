namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    /// <summary>
    /// A complex attribute stored with a ClientQuery.
    /// </summary>
    public interface IClientQueryAttribute
    {
    }
}
