/*
 * Pairs a range name with its number of cells. ToString gives, for example, "Totals (12 cells)".
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.QueryRunner
{
    public class NamedRangeCellCount
    {
        public string Name { get; set; }
        public int NumCells { get; set; }

        public override string ToString()
        {
            return $"{Name} ({NumCells} cells)";
        }
    }
}
