/*
 * Wraps an XML configuration file in an XDocument and exposes each setting as a property backed by
 * a child of the AtlasConfiguration root element. The Element and Attribute helpers create a
 * missing node the moment it is looked up. Reading a property can therefore add empty nodes to the
 * in-memory document, and those nodes reach disk only when Save is called. A missing file starts a
 * new document holding just the root. Getters supply defaults for empty or unparseable values, and
 * setters turn null into empty text. Subclasses add their own settings through the protected
 * ConfigurationElement, Element, Attribute and NullCheck members.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;

namespace RalsaZo.Atlas.Common.ConfigXml
{
    //*********************
    /// <summary>
    /// The class that implements the configuration file interface.
    /// </summary>
    ///
    public class ConfigXml : IConfigXml
    {
        /// <summary>
        /// These strings must match the element names already stored in existing files. Renaming
        /// one makes the stored value invisible and starts an empty element in its place.
        /// </summary>
        private static class ElementName
        {
            public static string AtlasConfiguration { get; } = "AtlasConfiguration";
            public static string AuthenticationRequired { get; } = "AuthenticationRequired";
            public static string Domain { get; } = "Domain";
            public static string LabelsLocation { get; } = "LabelsLocation";
            public static string LicensingServer { get; } = "LicensingServer";
            public static string Password { get; } = "Password";
            public static string SaveCache { get; } = "SaveCache";
            public static string SpnIdentity { get; } = "SpnIdentity";
            public static string Username { get; } = "Username";
        }

        private static class AttributeName
        {
            private static string AttributeNameFormat(string attributeName)
            {
                // Lowercases only the first character, so nameof(SpnIdentity) becomes
                // "spnIdentity".
                return attributeName.Substring(0, 1).ToLower() + attributeName.Substring(1);
            }

            public static string Name { get; } = AttributeNameFormat(nameof(Name));
            public static string Port { get; } = AttributeNameFormat(nameof(Port));
            public static string SpnIdentity { get; } = AttributeNameFormat(nameof(SpnIdentity));
        }

        public const string ConfigFilename = @"Config.xml"; //This is the filename the configuration file is saved as

        private XDocument configXml { get; }

        private string filename { get; }

        //********
        public ConfigXml(string configXmlFilename)
        {
            filename = configXmlFilename;
            try
            {
                if (File.Exists(filename))
                {
                    // ConfigurationElement looks only for a root named AtlasConfiguration, so a
                    // loaded file with any other root yields a null configuration element.
                    configXml = XDocument.Load(filename);
                }
                else
                {
                    configXml = new XDocument();
                    configXml.Add(new XElement(ElementName.AtlasConfiguration));
                }
            }
            catch (Exception e)
            {
                // A load error is logged and not rethrown, which leaves configXml null.
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, e, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);
            }
        }

        //********
        public void Save()
        {
            try
            {
                // Writes the whole document to the constructor's path, including any empty nodes
                // that getters created.
                configXml.Save(filename);
            }
            catch (Exception e)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, e, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);
                // Unlike the constructor, Save rethrows after logging, so callers see write
                // failures.
                throw;
            }
        }

        protected XElement ConfigurationElement => configXml.Element(ElementName.AtlasConfiguration);

        //********
        protected static XAttribute Attribute(XElement xElement, string attributeName)
        {
            // Adds an empty attribute when it is missing, so a read also changes the document.
            if (xElement.Attribute(attributeName) == null)
            {
                xElement.SetAttributeValue(attributeName, string.Empty);
            }
            return xElement.Attribute(attributeName);
        }

        //********
        protected static XElement Element(XElement xElement, string elementName)
        {
            // Adds an empty child when it is missing. With duplicate names, the first matching
            // child is used.
            if (xElement.Element(elementName) == null)
            {
                xElement.Add(new XElement(elementName));
            }
            return xElement.Element(elementName);
        }

        XElement AuthenticationRequiredElement => Element(ConfigurationElement, ElementName.AuthenticationRequired);

        public bool AuthenticationRequired
        {
            get
            {
                // Element never returns null here, so the real test is the parse. Empty text,
                // "yes" or "1" all fall back to true.
                if (AuthenticationRequiredElement == null || !bool.TryParse(AuthenticationRequiredElement.Value, out var value))
                {
                    return true;
                }
                return value;
            }
            set => AuthenticationRequiredElement.Value = value.ToString();
        }

        XElement SaveCacheElement => Element(ConfigurationElement, ElementName.SaveCache);

        public bool SaveCache
        {
            get
            {
                // Same rule as AuthenticationRequired: anything that is not "true" or "false"
                // reads as true.
                if (SaveCacheElement == null || !bool.TryParse(SaveCacheElement.Value, out var value))
                {
                    value = true;
                }
                return value;
            }
            set => SaveCacheElement.Value = value.ToString();
        }

        XElement LabelsLocationElement => Element(ConfigurationElement, ElementName.LabelsLocation);

        public string LabelsLocation
        {
            get => LabelsLocationElement.Value;
            // NullCheck is needed because assigning null to XElement.Value throws
            // ArgumentNullException.
            set => LabelsLocationElement.Value = NullCheck(value);
        }

        XElement LicensingServerElement => Element(ConfigurationElement, ElementName.LicensingServer);

        XAttribute LicensingServerNameAttribute => Attribute(LicensingServerElement, AttributeName.Name);

        public string LicensingServerName
        {
            // An empty attribute is left empty in the file, so the fallback is the name of
            // whichever machine reads it.
            get => string.IsNullOrEmpty(LicensingServerNameAttribute.Value) ? Environment.MachineName : LicensingServerNameAttribute.Value;
            set => LicensingServerNameAttribute.Value = value ?? string.Empty;
        }

        XAttribute LicensingServerPortAttribute => Attribute(LicensingServerElement, AttributeName.Port);

        public string LicensingServerPort
        {
            // The default port is returned as text, and a stored value is returned without any
            // numeric check.
            get => string.IsNullOrEmpty(LicensingServerPortAttribute.Value) ? $"{ServiceConfigManagement.DefaultPort}" : LicensingServerPortAttribute.Value;
            set => LicensingServerPortAttribute.Value = value ?? string.Empty;
        }

        XAttribute LicensingServerSpnIdentityAttribute => Attribute(LicensingServerElement, AttributeName.SpnIdentity);

        public string LicensingServerSpnIdentity
        {
            // Returns the stored text as is, with empty mapping to empty.
            get => string.IsNullOrEmpty(LicensingServerSpnIdentityAttribute.Value) ? string.Empty : LicensingServerSpnIdentityAttribute.Value;
            set => LicensingServerSpnIdentityAttribute.Value = value ?? string.Empty;
        }

        XElement UserNameElement => Element(ConfigurationElement, ElementName.Username);

        public string Username
        {
            get => UserNameElement.Value;
            set => UserNameElement.Value = NullCheck(value);
        }

        XElement DomainElement => Element(ConfigurationElement, ElementName.Domain);

        public string Domain
        {
            get => DomainElement.Value;
            set => DomainElement.Value = NullCheck(value);
        }

        XElement PasswordElement => Element(ConfigurationElement, ElementName.Password);

        public string Password
        {
            get => PasswordElement.Value;
            set => PasswordElement.Value = NullCheck(value);
        }

        XElement SpnIdentityElement => Element(ConfigurationElement, ElementName.SpnIdentity);

        public string SpnIdentity
        {
            get => SpnIdentityElement.Value;
            set => SpnIdentityElement.Value = NullCheck(value);
        }

        /// <summary>
        /// Used by every string setter, because XElement and XAttribute Value setters throw on
        /// null.
        /// </summary>
        protected static string NullCheck(string value)
        {
            return value ?? string.Empty;
        }
    }
}
