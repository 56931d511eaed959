/*
 * Holds one query's own data connections and its nested replacers. ReplaceAll renames the query's
 * own connections through the visitor and then recurses into the nested replacers. Afterwards it
 * saves the query through the save manager, chosen by runtime type, whether or not anything
 * changed.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class ReplaceQueryConnections : ReplaceQueryConnectionsBase
    {
        private List<IReplaceDataConnection> Connections { get; } = new List<IReplaceDataConnection>();

        public ReplaceQueryConnections(IQuery query, IReplaceQuerySaveManager saveManager,
            IEnumerable<IReplaceDataConnection> connections, List<IReplaceQueryConnections> otherConnections)
        {
            Query = query;
            SaveManager = saveManager;
            // Copied into a new list, so later changes to the caller's list do not affect this
            // replacer.
            OtherConnections = otherConnections.ToList();
            Connections.AddRange(connections);
        }

        private List<IReplaceQueryConnections> OtherConnections { get; }

        private IQuery Query { get; }

        private IReplaceQuerySaveManager SaveManager { get; }

        private void SaveInDocument()
        {
            // A null save manager skips saving; query types other than client, upload or batch are
            // not saved.
            if (SaveManager == null) return;

            if (Query is ClientQuery clientQuery)
            {
                // Client queries are saved under their content control title.
                SaveManager.SaveQuery(clientQuery.ContentControlTitle, clientQuery);
            }
            else if (Query is UploadQuery uploadQuery)
            {
                SaveManager.SaveUploadQuery(uploadQuery);
            }
            else if (Query is BatchTask batch)
            {
                SaveManager.SaveBatchTask(batch);
            }
        }

        public override bool ReplaceAll(Dictionary<string, string> replacements, ReplaceDataConnectionVisitor visitor)
        {
            var replaced = false;
            foreach (var connectionViewModel in Connections)
            {
                if (visitor.Replace(connectionViewModel))
                {
                    replaced = true;
                }
            }

            foreach (var connection in OtherConnections)
            {
                if (connection.ReplaceAll(replacements, visitor))
                {
                    replaced = true;
                }
            }

            // Runs even when nothing was replaced, unlike the project replacer, which saves only
            // on change.
            SaveInDocument();
            return replaced;
        }

        public override IEnumerable<IReplaceDataConnection> GetConnections()
        {
            // The query's own connections come first, then the nested ones, evaluated lazily.
            return Connections.Concat(OtherConnections.SelectMany(item => item.GetConnections()));
        }
    }
}
