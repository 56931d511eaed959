/*
 * Lists the queries that another query depends on by naming each cached data source it reads from.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
  using global::System.Collections.Generic;
  using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
  using global::System.Runtime.Serialization;

  [DataContract(Namespace = XmlNamespaces.JetUploader10, IsReference = false)]
  public class QueryDependency
  {
    [DataMember]
    public string DependsOnQueryId { get; set; }

    public static List<QueryDependency> BuildDependencies(ClientQuery query)
    {
      var dependencies = new List<QueryDependency>();

      var master = query?.UnionQuery;

      // A null query, or one with no union query, yields an empty list.
      if (master != null)
      {
        foreach (var child in master.MasterQueries)
        {
          foreach (var serverQuery in child.ServerQueries)
          {
            var primaryDataSource = serverQuery.PrimaryDataSource;

            // Adds one entry per server query whose primary source is a cache. Duplicates are
            // kept, so two server queries on the same cache give two entries.
            if (primaryDataSource?.DataSourceType == DataSourceType.Cache)
            {
              dependencies.Add(new QueryDependency
              {
                DependsOnQueryId = primaryDataSource.Name
              });
            }
          }
        }
      }
      
      return dependencies;
    }
  }
}
