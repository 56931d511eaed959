/*
 * A query field with a value, a numeric Id, read-only keys and name, aggregation, sort order and a
 * read-only attributes dictionary.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public interface IField
    {
        object Value { get; set; }

        int Id { get; set; }

        string DataSourceKey { get; }

        string Key { get; }

        Aggregation Aggregation { get; set; }

        SortOrder SortOrder { get; set; }

        string Name { get; }

        Dictionary<string, string> Attributes { get; }
    }
}
