/*
 * A serializable project page: title, visibility, tab order, thumbnail flag, orientation and
 * sizes, with the content arrangement held in a polymorphic Layout.
 */
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Page
    {
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public PageLayout PageLayout { get; set; }

        /// <summary>
        /// Holds either a Canvas or a Dashboard, the two types LayoutBase declares as known.
        /// </summary>
        [DataMember]
        public LayoutBase Layout { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        [DataMember]
        public int TabIndex { get; set; }

        [DataMember]
        public bool IsThumbnail { get; set; }

        [DataMember]
        public AtlasSize AspectRatio { get; set; }

        PageOrientation _orientation;
        [DataMember]
        public PageOrientation Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
            }
        }

        /// <summary>
        /// Kept separate from AspectRatio. Both are AtlasSize values and can be compared with
        /// IsEqual.
        /// </summary>
        [DataMember]
        public AtlasSize Size { get; set; }
    }
}
