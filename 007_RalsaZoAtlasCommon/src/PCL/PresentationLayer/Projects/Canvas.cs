/*
 * A free-form page layout that holds positioned diagram nodes and reports their content.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Canvas : LayoutBase
    {
        [DataMember]
        public IList<DiagramNode> DiagramNodes
        {
            get
            {
                // Creates an empty list on first read, so this getter never returns null.
                return _diagramNodes ?? (_diagramNodes = new List<DiagramNode>());
            }
            set
            {
                _diagramNodes = value;
            }                
        }

        private IList<DiagramNode> _diagramNodes;

        public override IList<ContentBase> GetContents()
        {
            // OfType drops nodes whose Content is null. For example, three nodes with one empty
            // yield a new two-item list.
            return DiagramNodes.Select(node => node.Content).OfType<ContentBase>().ToList();
        }
    }
}
