namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    /// <summary>
    /// How a query's results are presented.
    /// </summary>
    public interface IPresentation
    {
    }
}
