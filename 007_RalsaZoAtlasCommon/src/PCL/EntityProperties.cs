namespace RalsaZo.Atlas.Common.PCL
{
    /// <summary>
    /// Names of table-level metadata properties. Values are implicit, so reordering renumbers every
    /// later member.
    /// </summary>
    public enum EntityProperties
    {
        /// <summary>
        /// The internal name of the table
        /// </summary>
        Name,

        PrimaryIndex,

        SecurityKey,

        Label,

        TableGroup,

        TitleField1,

        TitleField2,

        ModifiedDateTime,

        ModifiedBy,

        ModifiedTransactionId,

        CreatedDateTime,

        CreatedBy,

        /// <summary>
        /// Separate date and time keys exist alongside the combined ModifiedDateTime key.
        /// </summary>
        ModifiedDate,

        ModifiedTime,

        CreatedDate,

        CreatedTime,

        DeveloperDocumentation,

        /// <summary>
        /// True/False Boolean property
        /// Validate the company is provided when querying and regenerate the field list
        /// </summary>
        SaveDataPerCompany
    }
}
