/*
 * Delegate mapping a connection name and a table name to a label string.
 */
namespace RalsaZo.Atlas.Common.Metadata
{
    public delegate string GetEntityLabelDelegate(string connectionName, string tableName);
}
