/*
 * Checks two view-model rules: a duplicated style keeps the matrix total row flag and its
 * aggregation, and an upload column's number sequence records an offset-account key whose field
 * depends on the data platform.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using Xunit;

namespace RalsaZo.Atlas.Tests.P009
{
    public class ViewModelRulesTests
    {
        [Fact]
        public void DuplicatedStyle_KeepsTheMatrixTotalRowsAggregation()
        {
            var style = new StyleFieldProperties { IsMatrixTotalRow = true };
            style.TotalAggregation = Aggregation.Average;

            var copy = style.Duplicate();

            Assert.True(copy.IsMatrixTotalRow);
            Assert.Equal(Aggregation.Average, copy.TotalAggregation);
        }

        [Fact]
        public void NumberSequence_RecordsThePlatformsOffsetAccount()
        {
            var ds = DataSource.Create(DataSourceType.Table, "LedgerJournalTrans");
            var column = new UploadColumn(FieldOutputField.Create("Voucher", Aggregation.None, false, "String", ds), 0);

            // Both calls share the condition and the code, and only the platform differs. The
            // second call overwrites the attribute: AX2012 gives
            // OffsetLedgerDimension_MainAccount, Ax7 gives OffsetAccount, both on the same table.
            column.SetNumberSequence(NumberSequenceCondition.OnceOnly, "GL", DataPlatform.AX2012);
            Assert.Equal("Table.LedgerJournalTrans.OffsetLedgerDimension_MainAccount", column.Field.Attributes["OffsetAccountKey"]);
            column.SetNumberSequence(NumberSequenceCondition.OnceOnly, "GL", DataPlatform.Ax7);
            Assert.Equal("Table.LedgerJournalTrans.OffsetAccount", column.Field.Attributes["OffsetAccountKey"]);
        }
    }
}
