/*
 * A connection that holds only a name, which the visitor renames in place.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class SimpleReplaceDataConnection : IReplaceDataConnection
    {
        public string Name { get; set; }
    }
}
