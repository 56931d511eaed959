/*
 * Shared markers: a passthrough filter prefix, an invert option letter, and the options separator.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Excel
{
    public static class ExcelCoreConstants
    {
        internal const string PASSTHROUGH_FILTER_PREFIX = @"#p#";
        public const char INVERT_FORMULA_OPTION = 'i';
        public const char OPTIONS_SEPARATOR = '#';
    }
}
