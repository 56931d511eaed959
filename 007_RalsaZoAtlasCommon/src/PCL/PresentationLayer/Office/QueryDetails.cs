/*
 * Serializable descriptor of a saved query: a required id, the filters tied to references, and the
 * cached queries it depends on. The private constructor forces creation through Create, and both
 * lists are made on first access.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
  using RalsaZo.Atlas.Common.PCL.Query;
  using global::System.Runtime.Serialization;

  [DataContract(Namespace = XmlNamespaces.JetUploader10, IsReference = false)]
  public class QueryDetails
  {
    private QueryDetails()
    {
    }

    public static QueryDetails Create()
    {
      // Leaves Id null, since only the setter checks it.
      return new QueryDetails();
    }

    public static QueryDetails Create(string id, ClientQuery query)
    {
      // Id is assigned first, so an empty id throws before any filters or dependencies are built.
      return new QueryDetails
      {
        Id = id,
        Filters = QueryFilter.GetQueryFilters(query),
        Dependencies = QueryDependency.BuildDependencies(query)
      };
    }

    public static QueryDetails Create(string id, UploadQuery query)
    {
      // Filters come from each upload template's query. No dependencies are built, so Dependencies
      // reads as an empty list.
      return new QueryDetails
      {
        Id = id,
        Filters = QueryFilter.GetServerQueryFilters(query.UploadTemplates.Select(template => template.Query))
      };
    }

    [DataMember]
    public string Id {
      get {
        return _id;
      }
      set {
        // The value is stored before the check, so a rejected value still replaces the old id.
        _id = value;
        if (string.IsNullOrEmpty(_id)) {
          throw new NullReferenceException("Query ID cannot be null or empty");
        }
      }
    }

    [DataMember]
    public List<QueryFilter> Filters {
      get {
        return _filters ?? (_filters = new List<QueryFilter>());
      }
      set {
        _filters = value;
      }
    }

    [DataMember]
    public List<QueryDependency> Dependencies {
      get {
        return _dependencies ?? (_dependencies = new List<QueryDependency>());
      }
      set {
        _dependencies = value;
      }
    }
      
      private List<QueryFilter> _filters;
      private string _id;

      private List<QueryDependency> _dependencies;

      private Dictionary<string, string> _attributes = new Dictionary<string, string>();

  }
}
