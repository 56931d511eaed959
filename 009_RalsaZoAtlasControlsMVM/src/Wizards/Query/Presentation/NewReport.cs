/*
 * Holds the output columns and grouping levels of a new report. The constructor defaults the
 * layout to tabular and turns headers on. RebuildColumnGroupTotals keeps each column's group
 * totals aligned with the current Groups list: one total per group, in group order, with earlier
 * settings kept for groups that still exist.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation
{
    public class NewReport : NewReportPresentationBase
    {
        public ObservableCollection2<IOutputField> OutputColumns { get; } = new ObservableCollection2<IOutputField>();
        public ObservableCollection<NewReportGroup> Groups { get; } = new ObservableCollection<NewReportGroup>();

        public NewReport()
        {
            Properties.Layout = ReportLayout.Tabular;
            IsShowHeaders = true;
        }

        public bool IsShowHeaders
        {
            get => _isShowHeaders;
            set => Set(() => IsShowHeaders, ref _isShowHeaders, value);
        }

        private bool _isShowHeaders;

        /// <summary>
        /// For example, with Groups [G1, G2] and a column holding totals for G2 and G3, the result
        /// is [new G1 total set to false, existing G2 total]. The G3 total is dropped.
        /// </summary>
        public void RebuildColumnGroupTotals()
        {
            foreach (var c in OutputColumns)
            {
                var newTotals = new List<NewReportGroupTotal>();
                foreach (var group in Groups)
                {
                    // Matching uses == on the group, so an existing total is reused only when it
                    // refers to the same group; otherwise a new total is created with false.
                    var testOldTotal = c.StyleProperties.GroupTotals.FirstOrDefault(g => g.Group == group);
                    if (testOldTotal == null)
                        testOldTotal = new NewReportGroupTotal(group, false);
                    newTotals.Add(testOldTotal);
                }

                // newTotals is built fully before the clear, so the reused total objects survive
                // and are added back.
                c.StyleProperties.GroupTotals.Clear();

                c.StyleProperties.GroupTotals.AddRange(newTotals);
            }
        }

    }
}
