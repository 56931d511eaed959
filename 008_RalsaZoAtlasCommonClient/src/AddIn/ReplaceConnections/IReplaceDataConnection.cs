namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    /// <summary>
    /// A data connection reference whose name can be renamed in place.
    /// </summary>
    public interface IReplaceDataConnection
    {
        string Name { get; set; }
    }
}
