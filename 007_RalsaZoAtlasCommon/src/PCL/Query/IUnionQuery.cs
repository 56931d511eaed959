/*
 * Holds a list of master queries and a list of columns.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public interface IUnionQuery
    {
        List<IMasterQuery> MasterQueries { get; set; }

        List<Column> Columns { get; set; }

    }
}
