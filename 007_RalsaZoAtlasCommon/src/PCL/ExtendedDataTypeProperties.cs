/*
 * Extended data type property names, including Extends and ArrayLength.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum ExtendedDataTypeProperties
    {
        Name,

        Label,

        HelpText,

        Extends,

        Id,

        ArrayLength
    }
}
