/*
 * Converts a list of License objects to and from a LicensePool XML element. The element groups
 * license keys by capability and, for Designer and Standard, by whether each license is named-user
 * or concurrent. ToXml sorts each license into one of six containers and writes one concurrent
 * limit per container. FromXml reads the containers back in a fixed order through
 * ExtractLicenseKeysFromNode, which builds slim License objects. Only the key, type, capability,
 * concurrent limit and the two disable flags pass through this format; every other License
 * property comes back at its default.
 */
using RalsaZo.Atlas.Common.PCL;
using System.Collections.Generic;
using System.Xml.Linq;

namespace RalsaZo.Atlas.Common.LicensingUtilities
{
    public static class LicensePool
    {
        public static XElement ToXml(IList<License> licenses)
        {
            var root = new XElement("LicensePool");
            var licNamedUserDesigner = new XElement("DesignerNamedUser");
            var licConcurrentDesigner = new XElement("DesignerConcurrent");
            var licNamedUserStandard = new XElement("StandardNamedUser");
            var licConcurrentStandard = new XElement("StandardConcurrent");
            var licDynamicsAx = new XElement("DynamicsAx");
            var licOData = new XElement("OData");
            // These keep the limit of the last concurrent license seen for each capability. Two
            // Designer licenses with limits 5 then 3 write ConcurrentLimit 3 on the container, and
            // FromXml gives both licenses 3.
            int concurrentDesignerLimit = 0;
            int concurrentStandardLimit = 0;
            foreach (License lic in licenses)
            {
                // A null LicenseKey makes the XAttribute constructor throw ArgumentNullException,
                // so every license passed in needs a key.
                var node = new XElement("License", new XAttribute("Key", lic.LicenseKey));
                node.Add(new XAttribute("LicenseType", lic.LicenseType));
                // A capability that matches none of the four cases leaves the license out of the
                // output entirely. Only Designer and Standard licenses carry the disable flags.
                switch (lic.LicenseCapabilities)
                {
                    case LicenseCapabilities.Designer:
                        node.Add(new XAttribute("DisableUpload", lic.DisableUpload));
                        node.Add(new XAttribute("DisableAutomation", lic.DisableAutomation));
                        // A limit above zero files the license as concurrent; zero or a negative
                        // limit files it as named-user.
                        if (lic.ConcurrentUserLimit > 0)
                        {
                            licConcurrentDesigner.Add(node);
                            concurrentDesignerLimit = lic.ConcurrentUserLimit;
                        }
                        else
                        {
                            licNamedUserDesigner.Add(node);
                        }
                        break;
                    case LicenseCapabilities.Standard:
                        node.Add(new XAttribute("DisableUpload", lic.DisableUpload));
                        node.Add(new XAttribute("DisableAutomation", lic.DisableAutomation));
                        if (lic.ConcurrentUserLimit > 0)
                        {
                            licConcurrentStandard.Add(node);
                            concurrentStandardLimit = lic.ConcurrentUserLimit;
                        }
                        else
                        {
                            licNamedUserStandard.Add(node);
                        }
                        break;
                    case LicenseCapabilities.DynamicsAx:
                        licDynamicsAx.Add(node);
                        break;
                    case LicenseCapabilities.OData:
                        licOData.Add(node);
                        break;
                }
            }
            if (concurrentDesignerLimit > 0) licConcurrentDesigner.Add(new XAttribute("ConcurrentLimit", concurrentDesignerLimit));
            if (concurrentStandardLimit > 0) licConcurrentStandard.Add(new XAttribute("ConcurrentLimit", concurrentStandardLimit));
            // The four Designer and Standard containers are always written, even when empty, while
            // DynamicsAx and OData appear only when they hold a license. FromXml treats a missing
            // container and an empty one the same.
            root.Add(licNamedUserDesigner);
            root.Add(licConcurrentDesigner);
            root.Add(licNamedUserStandard);
            root.Add(licConcurrentStandard);
            if (licDynamicsAx.HasElements) root.Add(licDynamicsAx);
            if (licOData.HasElements) root.Add(licOData);
                        
            return root;
        }

        /// <summary>
        /// Containers are read named-user before concurrent and Designer before Standard, so the
        /// returned order can differ from the list given to ToXml. For example, Designer concurrent
        /// followed by Standard named-user comes back as Standard named-user, then Designer
        /// concurrent.
        /// </summary>
        public static IList<License> FromXml(XElement root)
        {
            IList<License> licenses = new List<License>();

            var licNamedUserDesigner = root.Element("DesignerNamedUser");
            if (licNamedUserDesigner != null && licNamedUserDesigner.HasElements)
                ExtractLicenseKeysFromNode(licenses, licNamedUserDesigner, LicenseCapabilities.Designer);

            var licNamedUserStandard = root.Element("StandardNamedUser");
            if (licNamedUserStandard != null && licNamedUserStandard.HasElements)
                ExtractLicenseKeysFromNode(licenses, licNamedUserStandard, LicenseCapabilities.Standard);

            var licConcurrentDesigner = root.Element("DesignerConcurrent");
            if (licConcurrentDesigner != null && licConcurrentDesigner.HasElements)
                ExtractLicenseKeysFromNode(licenses, licConcurrentDesigner, LicenseCapabilities.Designer);

            var licConcurrentStandard = root.Element("StandardConcurrent");
            if (licConcurrentStandard != null && licConcurrentStandard.HasElements)
                ExtractLicenseKeysFromNode(licenses, licConcurrentStandard, LicenseCapabilities.Standard);

            var licDynamicsAx = root.Element("DynamicsAx");
            if (licDynamicsAx != null && licDynamicsAx.HasElements)
                ExtractLicenseKeysFromNode(licenses, licDynamicsAx, LicenseCapabilities.DynamicsAx);

            var licOData = root.Element("OData");
            if (licOData != null && licOData.HasElements)
                ExtractLicenseKeysFromNode(licenses, licOData, LicenseCapabilities.OData);

            return licenses;
        }

        private static void ExtractLicenseKeysFromNode(IList<License> licenses, XElement licenseContainer, LicenseCapabilities licenseCapabilities)
        {
            int concurrentLimit = 0;

            // A missing, zero or negative ConcurrentLimit leaves the limit at zero for every
            // license in the container. Text that is not an integer throws FormatException.
            var concurrentLimitAttribute = licenseContainer.Attribute("ConcurrentLimit");
            if (concurrentLimitAttribute != null && int.Parse(concurrentLimitAttribute.Value) > 0)
            {
                concurrentLimit = int.Parse(concurrentLimitAttribute.Value);
            }

            foreach (var node in licenseContainer.Elements("License"))
            {
                bool disableUpload = false, disableAutomation = false;

                var licenseKeyAttribute = node.Attribute("Key");
                var licenseTypeAttribute = node.Attribute("LicenseType");
                // A missing LicenseType defaults to Trial. An unknown name throws, and because
                // this runs before the key check, it throws even for an entry with no key.
                LicType licType = licenseTypeAttribute != null ? (LicType)System.Enum.Parse(typeof(LicType), licenseTypeAttribute.Value) : LicType.Trial;

                var disableUploadAttribute = node.Attribute("DisableUpload");
                // Only a parsed true changes the flag, so a missing attribute or False leaves it
                // false. Text other than True or False throws FormatException.
                if (disableUploadAttribute != null && bool.Parse(disableUploadAttribute.Value))
                {
                    disableUpload = bool.Parse(disableUploadAttribute.Value);
                }

                var disableAutomationAttribute = node.Attribute("DisableAutomation");
                if (disableAutomationAttribute != null && bool.Parse(disableAutomationAttribute.Value))
                {
                    disableAutomation = bool.Parse(disableAutomationAttribute.Value);
                }

                // Entries with a missing or empty Key are skipped. All licenses from one container
                // share its capability and limit.
                if (licenseKeyAttribute != null && !string.IsNullOrEmpty(licenseKeyAttribute.Value))
                {
                    licenses.Add(new License
                    {
                        LicenseKey = licenseKeyAttribute.Value,
                        LicenseCapabilities = licenseCapabilities,
                        ConcurrentUserLimit = concurrentLimit,
                        LicenseType = licType,
                        DisableUpload = disableUpload,
                        DisableAutomation = disableAutomation
                    });
                }
            }
        }
    }
}
