/*
 * A serializable project: a name, pages, parameters, client queries keyed by content id, upload
 * queries, batch tasks, saved versions and a thumbnail. Each dictionary property creates an empty
 * dictionary on first read when its field is null, so none of them returns null. The constructor
 * stamps new instances with the current version; a deserialized instance takes the Version read
 * from the XML.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Project : IAtlasVersion
    {
        public Project()
        {
            Version = AtlasVersion.Current.FullVersionWithConfig;
        }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Dictionary<string, ClientQuery> ContentIdToPresentationQueryDict
        {
            get
            {
                // Lazy creation here and in the other dictionary getters also covers a member that
                // is missing from the XML, because the serializer assigns only what it reads.
                return _contentIdToPresentationQueryDict ?? (_contentIdToPresentationQueryDict = new Dictionary<string, ClientQuery>());
            }
            set
            {
                _contentIdToPresentationQueryDict = value;
            }                
        }
        private Dictionary<string, ClientQuery> _contentIdToPresentationQueryDict;

        [DataMember]
        public Dictionary<string, UploadQuery> UploadQueries
        {
            get
            {
                return _uploadQueries ?? (_uploadQueries = new Dictionary<string, UploadQuery>());
            }
            set
            {
                _uploadQueries = value;
            }                
        }

        private Dictionary<string, UploadQuery> _uploadQueries;

        [DataMember]
        public Dictionary<string, DocumentParameter> Parameters
        {
            get
            {
                return _parameters ?? (_parameters = new Dictionary<string, DocumentParameter>());
            }
            set
            {
                _parameters = value;
            }                
        }

        private Dictionary<string, DocumentParameter> _parameters;

        [DataMember]
        public ProjectType ProjectType { get; set; }

        /// <summary>
        /// A public field rather than a guarded property. The initializer fills it for objects
        /// built with new; otherwise it holds whatever the serializer assigns.
        /// </summary>
        [DataMember]
        public List<Page> Pages = new List<Page>();

        /// <summary>
        /// Not a DataMember, so neither date is written out, and both are at their default on a
        /// deserialized Project.
        /// </summary>
        public DateTime DateModified { get; set; }
        
        public DateTime DateCreated { get; set; }

        [DataMember]
        public Dictionary<string, BatchTask> BatchTasks
        {
            get
            {
                return _batchTasks ?? (_batchTasks = new Dictionary<string, BatchTask>());
            }
            set
            {
                _batchTasks = value;
            }                
        }

        private Dictionary<string, BatchTask> _batchTasks = new Dictionary<string,BatchTask>();

        /// <summary>
        /// No lazy creation here, so this list stays null until it is assigned.
        /// </summary>
        [DataMember]
        public List<ProjectVersion> ProjectVersions { get; set; }

        [DataMember]
        public Image Thumbnail { get; set; }
    }
}
