/*
 * Records a row and column pair that is set once in the constructor and exposed read-only.
 */
namespace RalsaZo.Atlas.Common.PCL.Report
{
    public class Formula
    {
        private int _row;
        private int _col;

        public Formula(int row, int col)
        {
            this._row = row;
            this._col = col;
        }

        public int Row
        {
            get { return _row; }
        }

        public int Column
        {
            get { return _col; }
        }
    }
}
