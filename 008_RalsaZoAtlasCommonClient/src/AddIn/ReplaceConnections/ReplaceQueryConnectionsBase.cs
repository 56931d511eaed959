/*
 * Common base for query and project replacers: subclasses supply ReplaceAll and GetConnections,
 * and IsReplaced is a settable flag with no logic here.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public abstract class ReplaceQueryConnectionsBase : IReplaceQueryConnections
    {
        public abstract bool ReplaceAll(Dictionary<string, string> replacements,
            ReplaceDataConnectionVisitor visitor);

        public abstract IEnumerable<IReplaceDataConnection> GetConnections();

        public bool IsReplaced { get; set; }
    }
}
