namespace RalsaZo.Atlas.Common.PCL
{
    public enum LicenseCapabilities
    {
        Designer,

        Standard,

        ExcelOnly,

        // This is not really a license restriction
        // but compatibility with PCL code so it will not throw an exception
        ManagementService = 6,

        /// <summary>
        /// Numbering resumes after 6, so DynamicsAx is 7 and OData is 13; 3 to 5 are unused.
        /// </summary>
        DynamicsAx,

        Db,

        Cubes,

        CRM,

        Mobile,

        HubSpot,

        OData
    }
}
