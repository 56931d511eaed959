/*
 * Delegate returning a Metadata.Entity for a connection name and a table name.
 */
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.Query
{
    public delegate Metadata.Entity GetEntityByNameDelegate(string connectionName, string tableName);
}
