/*
 * Looks up entities by name, and relations by table and relation name.
 */
namespace RalsaZo.Atlas.Common.Query
{
    public interface IAtlasQueryBuilderCallback
    {
        Metadata.Entity GetEntity(string name);

        Metadata.EntityRelation GetEntityRelation(string tableName, string relationName);
    }
}
