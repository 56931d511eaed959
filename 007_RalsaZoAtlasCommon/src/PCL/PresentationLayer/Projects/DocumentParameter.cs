/*
 * A named parameter whose value can be of any type, plus XPath helpers for finding parameter
 * elements by name.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class DocumentParameter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }

        public override string ToString()
        {
            // For example, Name "Rate" with Value 5 gives Rate = '5'; a null Value prints empty
            // quotes.
            return $"{Name} = '{Value}'";
        }

        public static string XPathRoot(string xmlns)
        {
            return "/" + xmlns + ":" + nameof(DocumentParameter);
        }

        public static string XPathSearch(string xmlns, string parameterName)
        {
            // Example: xmlns "p" and name "Rate" give /p:DocumentParameter[p:Name="Rate"]. The
            // name is placed between double quotes exactly as given.
            return "/" + xmlns + ":" + nameof(DocumentParameter) + "[" + xmlns + ":" + nameof(Name) + "=\"" + parameterName + "\"]";
        }
    }
}
