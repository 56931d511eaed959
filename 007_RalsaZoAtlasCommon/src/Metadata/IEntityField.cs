/*
 * Describes an entity field by a numeric Id, a read-only Key, string attributes and a relation
 * list.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common.Metadata
{
    public interface IEntityField
    {
        Dictionary<string, string> Attributes { get; set; }

        int Id { get; set; }

        string Key { get; }

        List<EntityRelation> Relations { get; set; }
    }
}
