/*
 * Delegate mapping connection, entity and field names to a type string.
 */
namespace RalsaZo.Atlas.Common.Metadata
{
    public delegate string GetEntityFieldTypeDelegate(string connectionName, string entityName, string fieldName);
}
