/*
 * Collects, during one build, the direct data connections and the nested replacers; both lists
 * start empty.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class ReplaceConnectionsBuildContext
    {
        public List<IReplaceDataConnection> Connections { get; } = new List<IReplaceDataConnection>();

        public List<IReplaceQueryConnections> NestedConnections { get; } = new List<IReplaceQueryConnections>();
    }
}
