namespace RalsaZo.Atlas.Common.PCL
{
    /// <summary>
    /// The first seven members share EntityProperties values 0 to 6; SaveDataPerCompany is 7 here
    /// but 17 there.
    /// </summary>
    public enum ViewProperties
    {
        // The internal name of the table
        Name,

        PrimaryIndex,

        SecurityKey,

        Label,

        TableGroup,

        TitleField1,

        TitleField2,

        SaveDataPerCompany
    }
}
