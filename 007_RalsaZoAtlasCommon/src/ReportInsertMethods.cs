/*
 * Creates a fixed list of five report insert methods with their label parts and passes label
 * translation on to each of them. LabelsGet gives the "@" keys a caller should look up.
 * LabelsUpdate hands the resulting map to every method so each one rebuilds its Label.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common
{
    public class ReportInsertMethods
    {
        private readonly List<ReportInsertMethod> _reportInsertMethods = new List<ReportInsertMethod>();

        public ReportInsertMethods()
        {
            // The two cell methods share their first key and a separator. Only OverWrite is
            // flagged single-report-only.
            Methods.Add(new ReportInsertMethod(ReportInsertType.CellsVertically, new[] { "@LBL216", " – ", "@LBL279" },
                                               false));
            Methods.Add(new ReportInsertMethod(ReportInsertType.CellsHorisontally, new[] { "@LBL216", " – ", "@LBL280" },
                                               false));
            Methods.Add(new ReportInsertMethod(ReportInsertType.Columns, new[] { "@LBL5" }, false));
            Methods.Add(new ReportInsertMethod(ReportInsertType.Rows, new[] { "@LBL201" }, false));
            Methods.Add(new ReportInsertMethod(ReportInsertType.OverWrite, new[] { "@LBL388" }, true));
        }

        public List<ReportInsertMethod> Methods
        {
            get { return _reportInsertMethods; }
        }

        public List<string> LabelsGet()
        {
            var retVal = new List<string>();
            foreach (var reportInsertMethod in Methods)
            {
                foreach (var labelPart in reportInsertMethod.Labels)
                {
                    // Only parts starting with "@" are treated as keys, so separator text is
                    // skipped. A key used by several methods is listed once per use, so "@LBL216"
                    // appears twice.
                    if (labelPart.Substring(0, 1).Equals("@")) retVal.Add(labelPart);
                }
            }
            return retVal;
        }

        public void LabelsUpdate(Dictionary<string,string> labels)
        {
            foreach (var insertMethod in Methods)
            {
                insertMethod.LabelsUpdate(labels);
            }
        }
    }
}
