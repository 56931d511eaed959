/*
 * Each filter pairs a reference string (RefersTo) with the last value used for it. Filters are
 * gathered from the range fields of server queries, taken either from a client query's union or
 * from any given set of server queries.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Linq;
  using PCL;
  using PCL.Query;
  using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
  using global::System.Runtime.Serialization;

  [DataContract(Namespace = XmlNamespaces.JetUploader10, IsReference = false)]
  public class QueryFilter
  {
    [DataMember]
    public string RefersTo { get; set; }

    /// <summary>
    /// The LastValue used. If it's a String range, will be the final string, so be careful using this as an explicit filter. 
    /// It's mainly here for identifying what the QueryResult covers.
    /// </summary>
    [DataMember]
    public string LastValue { get; set; }
      
		public static List<QueryFilter> GetQueryFilters(ClientQuery query)
    {
      // A missing query or union query yields an empty list rather than null.
      if (query == null)
      {
        return new List<QueryFilter>();
      }

      var master = query.UnionQuery;

      if (master == null)
      {
        return new List<QueryFilter>();
      }
      else
      {
        return GetServerQueryFilters(master.MasterQueries.SelectMany(master1 => master1.ServerQueries));
      }
    }

    private static List<QueryFilter> GetLabelQueryFilters(LabelPresentation label)
    {
      var filters = new List<QueryFilter>();

      // Each of Connection, Label and Language that starts with "=" adds one filter, pairing that
      // text with its matching Value property. A null property is skipped by the ?? false. For
      // example, Label "=B2" with LabelValue "Q1" gives one filter.
      if (label.Connection?.StartsWith("=") ?? false)
      {
        filters.Add(new QueryFilter
        {
          RefersTo = label.Connection,
          LastValue = label.ConnectionValue
        });
      }

      if (label.Label?.StartsWith("=") ?? false)
      {
        filters.Add(new QueryFilter
        {
          RefersTo = label.Label,
          LastValue = label.LabelValue
        });
      }

      if (label.Language?.StartsWith("=") ?? false)
      {
        filters.Add(new QueryFilter
        {
          RefersTo = label.Language,
          LastValue = label.LanguageValue
        });
      }
      return filters;
    }

    public static List<QueryFilter> GetServerQueryFilters(IEnumerable<IServerQuery> serverQueries)
		{
			var filters = new List<QueryFilter>();

			foreach (var server in serverQueries)
			{
				foreach (var field in server.GetRangeFields())
				{
					if (field.HasRefersTo())
					{
						// Only fields with a reference are kept, in query-then-field order and
						// without de-duplication. A null Value becomes "", and a Value of 42
						// becomes "42".
						filters.Add(new QueryFilter
						{
							LastValue = (field.Value ?? string.Empty).ToString(),
							RefersTo = field.GetRefersTo()
						});
					}
				}
			}

			return filters;
		}
  }
}
