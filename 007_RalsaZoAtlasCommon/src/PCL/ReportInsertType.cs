/*
 * How report output is inserted: as cells, columns or rows, by overwriting, or by expanding as
 * needed.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum ReportInsertType
    {
        CellsVertically,

        CellsHorisontally,

        Columns,

        Rows,

        OverWrite,

        ExpandAsNeeded
    }
}
