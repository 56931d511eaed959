/*
 * Holds help text for data platforms ("services"), their entities, and features, and is read from
 * and written to XML through AtlasIO. PruneEmpty drops services, and entities within them, that
 * carry no description and no non-empty sources. The Get methods then look items up by key,
 * ignoring case.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.CommonClient
{
    /// <summary>
    /// Allows users to get more information about the schema tree, i.e, service, entity, etc.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Documentation
    {
        [DataMember]
        public List<ServiceHelp> Services { get; set; } = new List<ServiceHelp>();
        [DataMember]
        public List<FeatureHelp> Features { get; set; } = new List<FeatureHelp>();
        /// <summary>
        /// Only services and their entities are pruned, and Features are left as they are.
        /// Iterating over a ToList copy lets items be removed from Services during the loop.
        /// </summary>
        public void PruneEmpty()
        {
            foreach (var service in Services.ToList())
            {
                service.PruneEmpty();
                if (service.IsEmpty()) Services.Remove(service);
            }
        }

        public EntityHelp GetEntity(string platform, string entityName)
        {
            var service = GetService(platform);
            if (service != null)
            {
                // Looks for the entity inside the matching service only. Returns null when the
                // platform or the entity is not found.
                return service.Entities.FirstOrDefault(e => e.Name.Equals(entityName, System.StringComparison.InvariantCultureIgnoreCase));
            }
            return null;
        }

        public ServiceHelp GetService(string platform)
        {
            // The platform is matched against DataPlatform ignoring case. Returns the first match,
            // or null.
            return Services.FirstOrDefault(s => s.DataPlatform.Equals(platform, System.StringComparison.InvariantCultureIgnoreCase));
        }

        public FeatureHelp GetFeature(string code)
        {
            return Features.FirstOrDefault(f => f.Code.Equals(code, System.StringComparison.InvariantCultureIgnoreCase));
        }

        public void Load(Stream stream)
        {
            var documentation = AtlasIO.Deserialize<Documentation>(stream);
            // The current lists are replaced only when deserialization yields an object. Otherwise
            // they stay as they were.
            if (documentation != null)
            {
                Services = documentation.Services;
                Features = documentation.Features;
            }
        }

        public void Save(Stream stream)
        {
            AtlasIO.Serialize(this, stream);
        }
    }

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public abstract class HelpBase
    {
        /// <summary>
        /// EmitDefaultValue=false leaves out only null. The empty-string defaults here are still
        /// written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Title { get; set; } = string.Empty;
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; } = string.Empty;
        [DataMember(EmitDefaultValue = false)]
        public List<HelpSource> Sources { get; set; } = new List<HelpSource>();

        public virtual bool IsEmpty()
        {
            // Title does not count toward emptiness. For example, a blank Description with one
            // source whose Url is set makes the item non-empty.
            return string.IsNullOrEmpty(Description) ? (Sources.Count == 0 || Sources.All(source => source.IsEmpty())) : false;
        }
    }

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class HelpSource
    {
        [DataMember(EmitDefaultValue = false)]
        public string Title { get; set; } = string.Empty;
        [DataMember(EmitDefaultValue = false)]
        public string Icon { get; set; } = string.Empty;
        [DataMember(EmitDefaultValue = false)]
        public string Url { get; set; } = string.Empty;

        public bool IsEmpty()
        {
            // A source counts as empty only when Title, Icon and Url are all null or empty.
            return string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(Icon) && string.IsNullOrEmpty(Url);
        }
    }

    /// <summary>
    /// Name sets the contract name written for this type to "Feature" instead of the class name.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", Name = "Feature")]
    public class FeatureHelp : HelpBase
    {
        [DataMember]
        public string Code { get; set; }
    }

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", Name = "Service")]
    public class ServiceHelp : HelpBase
    {
        [DataMember]
        public List<EntityHelp> Entities { get; set; } = new List<EntityHelp>();

        public ServiceHelp(string dataPlatform)
        {
            DataPlatform = dataPlatform;
        }

        [DataMember]
        public string DataPlatform { get; set; }

        public void PruneEmpty()
        {
            // Entities are iterated over a copy so that removal inside the loop is allowed.
            foreach (var entity in Entities.ToList())
            {
                if (entity.IsEmpty())
                    Entities.Remove(entity);
            }
        }

        public override bool IsEmpty()
        {
            // A service is empty only when its own help is empty and it has no entities, or all of
            // them are empty.
            return base.IsEmpty()? (Entities.Count == 0 || Entities.All(e => e.IsEmpty())) : false;
        }
    }

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", Name = "Entity")]
    public class EntityHelp : HelpBase
    {
        public EntityHelp(string name)
        {
            Name = name;
        }

        [DataMember]
        public string Name { get; set; }
    }
}
