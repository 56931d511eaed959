/*
 * Wraps a license capability value so views can bind to IsDesigner, which is true only when the
 * capability equals Designer exactly.
 */
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class LicTypeAccessVisibility
    {
        public LicTypeAccessVisibility(LicenseCapabilities license)
        {
            Capabilities = license;
        }

        private LicenseCapabilities Capabilities { get; set; }

        public bool IsDesigner => this.Capabilities == LicenseCapabilities.Designer;
    }
}
