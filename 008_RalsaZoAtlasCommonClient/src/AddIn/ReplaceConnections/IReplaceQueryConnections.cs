using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    /// <summary>
    /// Node of the connection-replacement tree (a query or a project with its nested nodes).
    /// </summary>
    public interface IReplaceQueryConnections
    {
        bool ReplaceAll(Dictionary<string, string> replacements, ReplaceDataConnectionVisitor visitor);

        IEnumerable<IReplaceDataConnection> GetConnections();

        bool IsReplaced { get; set; }
    }
}
