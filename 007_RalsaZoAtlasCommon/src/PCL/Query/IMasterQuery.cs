/*
 * A master query that groups server queries with their relations and columns. It also holds
 * attributes keyed by AtlasQueryAttributeName and a nullable unsigned RecordLimit.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public interface IMasterQuery
    {
        Guid Id { get; }

        List<IServerQuery> ServerQueries { get; set; }

        void AddServerQuery(IServerQuery serverQuery);

        Dictionary<AtlasQueryAttributeName, string> Attributes { get; set; }

        ColumnCollection Columns { get; set; }

        List<ServerQueryRelation> ServerQueryRelations { get; }

        uint? RecordLimit { get; set; }
    }
}
