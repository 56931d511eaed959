/*
 * Pairs a connection name with the query item it came from.
 */
namespace RalsaZo.Atlas.Controls.MVM.VerifyConnection
{
    public class ConnectionItem
    {
        public ConnectionItem(string connectionName, QueryItem queryItem)
        {
            this.Name = connectionName;
            this.Query = queryItem;
        }

        public string Name { get; }
        public QueryItem Query { get; }
    }
}
