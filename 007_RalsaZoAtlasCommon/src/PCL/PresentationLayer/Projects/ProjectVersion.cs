/*
 * A saved snapshot of a full Project, with its creation time and a description.
 * Project.ProjectVersions holds a list of these.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class ProjectVersion
    {
        [DataMember]
        public Project Project { get; set; }

        [DataMember]
        public DateTime CreatedDateTime { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
