/*
 * Wraps a License from the pool together with its allocation state, and derives read-only flags
 * and a display label from the license's capabilities, type and concurrent limit. Only License,
 * Allocated and AllocatedTo are data members; the computed properties are re-evaluated from
 * License on every read, so License must be non-null before any of them is used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class LicensePoolLicense
    {
        public static readonly Dictionary<LicenseCapabilities, string> LicenseCapabilitiesLabel = new Dictionary<LicenseCapabilities, string>
        {
            {LicenseCapabilities.Designer, "Designer"},
            {LicenseCapabilities.Standard, "Standard"},
            {LicenseCapabilities.ManagementService, "Management Service"},
            {LicenseCapabilities.DynamicsAx, "Dynamics AX"},
            {LicenseCapabilities.OData, "OData"}
        };

        /// <summary>
        /// Capabilities the Server property counts as server licenses; Designer and Standard are
        /// not among them.
        /// </summary>
        private static readonly LicenseCapabilities[] Servers =
        {
            LicenseCapabilities.ManagementService, LicenseCapabilities.DynamicsAx, LicenseCapabilities.OData
        };

        public LicensePoolLicense(License license)
        {
            License = license;
        }

        [DataMember]
        public License License { get; set; }

        [DataMember]
        public bool Allocated { get; set; }

        [DataMember]
        public string AllocatedTo { get; set; }

        public bool Designer => License.LicenseCapabilities == LicenseCapabilities.Designer;

        public bool Standard => License.LicenseCapabilities == LicenseCapabilities.Standard;

        /// <summary>
        /// A limit of 0 or less yields false: a limit of 0 gives false and a limit of 5 gives true.
        /// </summary>
        public bool Concurrent => License.ConcurrentUserLimit > 0;

        public bool Server => Servers.Contains(License.LicenseCapabilities);

        public bool IsProductionLiense => License.LicenseType != LicType.PaaSExemption;

        /// <summary>
        /// Capabilities without a label entry give null instead of throwing KeyNotFoundException.
        /// </summary>
        public string LicenseType => !LicenseCapabilitiesLabel.ContainsKey(License.LicenseCapabilities)
            ? null : LicenseCapabilitiesLabel[License.LicenseCapabilities];
    }
}
