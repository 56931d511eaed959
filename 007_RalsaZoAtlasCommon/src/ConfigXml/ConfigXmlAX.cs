/*
 * Adds two string settings, AXServerName and AXServerPort, to the shared configuration document.
 * Each is stored as a child of the root, created empty on first access and written by the base
 * Save. The port is kept as text and is never checked to be a number.
 */
namespace RalsaZo.Atlas.Common.ConfigXml
{
    //*********************
    /// <summary>
    /// The dynamics ax server metadata
    /// </summary>
    ///
    public class ConfigXmlAX : ConfigXml
    {
        //********
        public ConfigXmlAX(string configXmlFilename) : base(configXmlFilename)
        {
        }

        System.Xml.Linq.XElement AXServerNameElement => Element(base.ConfigurationElement, "AXServerName");

        //********
        public string AXServerName 
        {
            get => AXServerNameElement.Value;
            // Null is stored as empty text, so the getter then returns "".
            set => AXServerNameElement.Value = NullCheck(value);
        }

        System.Xml.Linq.XElement AXServerPortElement => Element(base.ConfigurationElement, "AXServerPort");

        //********
        public string AXServerPort 
        {
            get => AXServerPortElement.Value;
            set => AXServerPortElement.Value = NullCheck(value);
        }
    }
}
