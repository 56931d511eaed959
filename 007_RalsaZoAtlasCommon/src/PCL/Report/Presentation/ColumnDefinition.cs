/*
 * Base for report column definitions, pairing an output report column with a data index.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.Report.Presentation
{
    public abstract class ColumnDefinition
    {
        public ReportColumn OutputColumn { get; set; }

        public int ColumnDataIndex { get; set; }
    }
}
