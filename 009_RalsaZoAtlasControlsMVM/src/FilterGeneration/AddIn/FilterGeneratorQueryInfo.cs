/*
 * Holds plain data about a filter generation request. FilterGeneratorQueryInfo can only be made
 * through its three factory methods, which set the flags for a formula query, for a report query
 * with its insert type, or for any other query. PickAnchorResult carries a success flag with
 * absolute and relative row and column values and does no computation of its own.
 */
using PL = RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.FilterGeneration.AddIn
{
    public class FilterGeneratorQueryInfo
    {
        public bool IsFormula { get; set; }
        public bool IsReport { get; set; }
        public PL.ReportInsertType ReportInsertType { get; set; }

        private FilterGeneratorQueryInfo() { }

        public static FilterGeneratorQueryInfo CreateFormulaQuery()
        {
            return new FilterGeneratorQueryInfo
            {
                IsFormula = true,
            };
        }

        public static FilterGeneratorQueryInfo CreateReportQuery(PL.ReportInsertType reportInsertType)
        {
            return new FilterGeneratorQueryInfo
            {
                IsFormula = false,
                IsReport = true,
                ReportInsertType = reportInsertType
            };
        }

        public static FilterGeneratorQueryInfo CreateOtherQuery()
        {
            return new FilterGeneratorQueryInfo
            {
                IsFormula = false,
                IsReport = false
            };
        }
    }
   

    public class PickAnchorResult
    {
        public bool IsSuccess { get; set; }
        public int AbsoluteRow { get; set; }
        public int AbsoluteColumn { get; set; }
        public int RelativeRow { get; set; }
        public int RelativeColumn { get; set; }
    }
}
