/*
 * Turns queries, upload queries, projects and batch tasks into XML strings with
 * AtlasSerializer.Xml, and reads query entries and query details back. Each Save method first
 * wraps its payload in an entry keyed by an id, then serializes that entry. A null entry is
 * rejected with NullReferenceException.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
  using RalsaZo.Atlas.Common.PCL.Batch;
  using System;
  using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
  using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
  using RalsaZo.Atlas.Common.PCL.Serialization;

  public class QuerySerializer
  {
    public static string SaveQuery(string id, ClientQuery query)
    {
        var serializeQueryEntry = SerializeQueryEntry(CreateQueryEntry(id, query));
        return serializeQueryEntry;
    }

    public static string SerializeQueryEntry(JetUploaderQueryEntry entry)
    {
      if (entry == null)
      {
        throw new NullReferenceException("Cannot serialize null AtlasQueryEntry");
      }

      return Serialize(entry);
    }

    public static JetUploaderQueryEntry CreateQueryEntry(ClientQuery query)
    {
      // The query's ContentControlTitle serves as the id, so an empty title makes the QueryDetails
      // Id setter throw.
      return CreateQueryEntry(query.ContentControlTitle, query);
    }

    public static JetUploaderQueryEntry CreateQueryEntry(string id, ClientQuery query)
    {
      return JetUploaderQueryEntry.Create(QueryDetails.Create(id, query), query);
    }


    public static string SaveUploadQuery(string id, UploadQuery query)
    {
      var serializeQueryEntry = SerializeUploadQueryEntry(CreateUploadQueryEntry(id, query));
      return serializeQueryEntry;
    }

    public static JetUploaderUploadQueryEntry CreateUploadQueryEntry(string id, UploadQuery query)
    {
      return new JetUploaderUploadQueryEntry
      {
        QueryDetails = QueryDetails.Create(id, query),
        UploadQuery = query
      };
    }

    private static string SerializeUploadQueryEntry(JetUploaderUploadQueryEntry entry)
    {
      if (entry == null)
      {
        throw new NullReferenceException("Cannot serialize null AtlasQueryEntry");
      }

      // Uses the same serializer as the Serializer property but bypasses the generic Serialize
      // helper.
      return RalsaZo.Atlas.Common.PCL.Serialization.AtlasSerializer.Xml.WriteObject(entry);
    }
      
      /// <summary>
      /// Expression-bodied, so AtlasSerializer.Xml is read on every access.
      /// </summary>
      private static ISerializer Serializer => RalsaZo.Atlas.Common.PCL.Serialization.AtlasSerializer.Xml;
      

      public static string Serialize<T>(T entry) where T : class
      {
          if (entry == null)
          {
              // The message names the type, so a failure shows which kind of entry was null.
              throw new NullReferenceException($"Cannot serialize null object ({typeof(T)})");
          }

          return Serializer.WriteObject(entry);
      }

    public static string SaveProject(string id, Project project, bool isFormulaDrillDown)
    {
      var serializeProject = SerializeProject(CreateProjectEntry(id, project, isFormulaDrillDown));
      return serializeProject;
    }
    
    public static JetUploaderProjectEntry CreateProjectEntry(string id, Project project,  bool isFormulaDrillDown)
    {
      // The caller's project is renamed before the entry is built. With an empty id the rename
      // still happens, and then the ProjectDetails Id setter throws.
      project.Name = id;
      return new JetUploaderProjectEntry()
      {
        Details = new ProjectDetails
        {
          Id = id,
          IsFormulaDrillDown = isFormulaDrillDown
        },
        Project = project
      };
    }

    private static string SerializeProject(JetUploaderProjectEntry entry)
    {
      return Serialize(entry);
    }
    
    public static string SaveBatchTask(BatchTask task)
    {
      // The entry is keyed by the task's Title rather than a separate id.
      var entry = new JetUploaderBatchQueryEntry
      {
        Id = task.Title,
        BatchTask = task
      };
      return Serialize(entry);
    }

    public static JetUploaderQueryEntry DeserializeQueryEntry(string xml)
    {
      // Reads the XML back as a query entry, using the same serializer that writes it.
      return Serializer.ReadObject<JetUploaderQueryEntry>(xml);
    }

    public static QueryDetails DeserializeQueryDetails(string xml)
    {
      return Serializer.ReadObject<QueryDetails>(xml);
    }
  }
}
