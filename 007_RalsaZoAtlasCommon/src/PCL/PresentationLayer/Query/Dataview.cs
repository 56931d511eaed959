/*
 * Serializable link from a query to a project, with saved-query info and a condition string. The
 * constructor takes the project's Name as the Id and leaves Id null when no project is given.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    [DataContract(Namespace = "http://www.uploader.example/JetUploader10")]
    public class Dataview
    {
        public Dataview(RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.Project project)
        {
            Project = project;
            if (project != null)
            {
                Id = project.Name;
            }
        }

        [DataMember] string _id;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public AtlasSavedQuery QueryInfo { get; set; }

        [DataMember]
        public RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects.Project Project { get; set; }

        [DataMember]
        public string Condition { get; set; }
    }
}
