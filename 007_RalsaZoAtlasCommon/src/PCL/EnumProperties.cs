/*
 * Property names that describe an enum, such as label, help and display length.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum EnumProperties
    {
        Name,

        Help,

        DisplayLength,

        Label,

        ConfigurationKey,

        Style,

        UseEnumValue,

        AnalysisUsage
    }
}
