/*
 * Groups string constants by area. DataTableProperties holds the ColumnType property name.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    public static class Constants
    {
        public static class DataTableProperties
        {
            public const string COLUMN_TYPE = "ColumnType";
        }
    }
}
