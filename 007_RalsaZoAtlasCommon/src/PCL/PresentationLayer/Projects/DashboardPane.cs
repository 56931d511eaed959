/*
 * One dashboard pane, with an id and its own Title, which is separate from the Title on its
 * inherited Content.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class DashboardPane : ContentContainerBase
    {
        [DataMember]
        public string PaneId { get; set; }

        [DataMember]
        public string Title { get; set; }
    }
}
