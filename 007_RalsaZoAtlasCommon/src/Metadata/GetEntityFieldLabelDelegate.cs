/*
 * Delegate mapping connection, table and field names to a label string.
 */
namespace RalsaZo.Atlas.Common.Metadata
{
    public delegate string GetEntityFieldLabelDelegate(string connectionName, string tableName, string fieldName);
}
