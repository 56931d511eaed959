/*
 * A plain text content item with its text style and a border flag. Clearing empties only the text.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class TextContent : ContentBase
    {
        /// <summary>
        /// This private field, not Style, is the serialized member, so the field's name is the
        /// element name in the XML.
        /// </summary>
        [DataMember]
        private TextStyle _style = new TextStyle();

        [DataMember]
        public string Text { get; set; }

        public TextStyle Style
        {
            // Recreates a default style when the field is null, so Style never returns null.
            get => _style ?? (_style = new TextStyle());
            set => _style = value;
        }

        [DataMember]
        public bool IsShowBorder { get; set; }

        public override void ClearData()
        {
            Text = "";
        }
    }
}
