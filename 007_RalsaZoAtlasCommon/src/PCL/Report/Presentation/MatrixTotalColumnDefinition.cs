/*
 * Total column definition that only records its value column; ColumnDataIndex stays 0 until it is
 * set.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.Report.Presentation
{
    public class MatrixTotalColumnDefinition : ColumnDefinition
    {
        public MatrixTotalColumnDefinition(ReportColumn valueColumn)
        {
            OutputColumn = valueColumn;
        }
    }
}
