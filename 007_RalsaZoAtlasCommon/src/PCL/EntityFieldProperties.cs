/*
 * Property names that describe an entity field, such as its type, label, help, string size, enum
 * link and edit rules.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum EntityFieldProperties
    {
        ExtendedDataType,

        Name,

        Label,

        Help,

        HelpText,

        EnumType,

        DataSource,

        DataField,

        ConfigurationKey,

        StringSize,

        Type,

        Visible,

        Id,

        EnumValue,

        AllowEditOnCreate,

        AllowEdit,

        Mandatory
    }
}
