/*
 * Holds one license's details and can fill them from an XML license document whose root element is
 * License. The two-argument constructor stores the raw document and message, then FillObject
 * copies each child element that is present into the matching property and leaves the rest at
 * their type defaults. The parameterless constructor instead seeds a trial license stamped with
 * the current build, and the two constructors share none of that setup.
 */
using RalsaZo.Atlas.Common.PCL;
using System;
using System.Xml.Linq;

namespace RalsaZo.Atlas.Common.LicensingUtilities
{
    public class License
    {
        public License()
        {
            CompanyName = string.Empty;
            LicenseType = LicType.Trial;
            BuildNum = AtlasVersion.Current.FullVersionWithConfig;
        }

        /// <summary>
        /// This does not run the parameterless constructor. When the document lacks LicenseType,
        /// LicenseCompany or BuildNumber, those properties stay at the enum's zero value, null and
        /// null, not at Trial, empty and the current build.
        /// </summary>
        public License(string licenseDoc, string errorMsg)
        {
            LicenseDoc = licenseDoc;
            ErrorMsg = errorMsg;
            FillObject();
        }

        private void FillObject()
        {
            // A null or empty document leaves every parsed property unset. Malformed XML makes
            // XDocument.Parse throw, and a root with any name other than License is ignored
            // without error.
            if (!string.IsNullOrEmpty(LicenseDoc))
            {
                XDocument xDoc = XDocument.Parse(LicenseDoc);
                var root = xDoc.Element("License");
                if (root != null)
                {
                    if (root.Element("HardwareId") != null)
                        HardwareId = root.Element("HardwareId").Value;
                    if (root.Element("LicenseKey") != null)
                        LicenseKey = root.Element("LicenseKey").Value;
                    if (root.Element("LicenseCompany") != null)
                        CompanyName = root.Element("LicenseCompany").Value;
                    // Enum.Parse is case-sensitive and also accepts a numeric string; an unknown
                    // name throws ArgumentException.
                    if (root.Element("LicenseType") != null)
                        LicenseType = (LicType)Enum.Parse(typeof(LicType), root.Element("LicenseType").Value);
                    // The element holds DateTime ticks, not a formatted date: 864000000000 gives
                    // one day after DateTime.MinValue. Non-numeric text throws FormatException.
                    if (root.Element("ExpiryDate") != null)
                        ExpiryDate = new DateTime(long.Parse(root.Element("ExpiryDate").Value));
                    if (root.Element("FirstName") != null)
                        FirstName = root.Element("FirstName").Value;
                    if (root.Element("LastName") != null)
                        LastName = root.Element("LastName").Value;
                    if (root.Element("Email") != null)
                        Email = root.Element("Email").Value;
                    if (root.Element("BuildNumber") != null)
                        BuildNum = root.Element("BuildNumber").Value;
                    // The value is read as an integer and cast, so the element must hold the
                    // numeric value, not the member name.
                    if (root.Element("LicenseCapabilities") != null)
                        LicenseCapabilities = (LicenseCapabilities)int.Parse(root.Element("LicenseCapabilities").Value);
                    if (root.Element("MachineUserName") != null)
                        MachineUserName = root.Element("MachineUserName").Value;
                    if (root.Element("MachineUserDomainName") != null)
                        MachineUserDomainName = root.Element("MachineUserDomainName").Value;
                    if (root.Element("ConcurrentUserLimit") != null)
                        ConcurrentUserLimit = int.Parse(root.Element("ConcurrentUserLimit").Value);
                    // bool.Parse accepts True or False in any letter case and throws
                    // FormatException on other text, such as 1 or yes.
                    if (root.Element("DisableUpload") != null)
                        DisableUpload = bool.Parse(root.Element("DisableUpload").Value);
                    if (root.Element("DisableAutomation") != null)
                        DisableAutomation = bool.Parse(root.Element("DisableAutomation").Value);
                }
            }
        }

        /// <summary>
        /// DateCreated, DateActivated, NumActivation, MaxActivation and Enabled are never read from
        /// the document; they only hold what callers assign.
        /// </summary>
        public string LicenseDoc { get; set; }
        public string ErrorMsg { get; set; }
        public DateTime DateCreated { get; set; }
        public LicType LicenseType { get; set; }
        public string BuildNum { get; set; }
        public string CompanyName { get; set; }
        public string LicenseKey { get; set; }
        public string HardwareId { get; set; }
        public DateTime? DateActivated { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int NumActivation { get; set; }
        public int MaxActivation { get; set; }
        public bool Enabled { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public bool DisableUpload { get; set; }
        public bool DisableAutomation { get; set; }
        public LicenseCapabilities LicenseCapabilities { get; set; }
        public string MachineUserName { get; set; }
        public string MachineUserDomainName { get; set; }
        public int ConcurrentUserLimit { get; set; }
    }
}
