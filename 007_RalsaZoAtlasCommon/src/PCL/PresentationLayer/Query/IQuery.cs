namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    /// <summary>
    /// A query of a document or snippet: a ClientQuery, UploadQuery or BatchTask.
    /// </summary>
    public interface IQuery
    {
    }
}
