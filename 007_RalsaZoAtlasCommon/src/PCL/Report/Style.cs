/*
 * Ties a line number to a style name and a total-row flag. The two-argument constructor leaves
 * TotalRow false. Only LineNo can change after construction; StyleName and TotalRow are read-only.
 */
namespace RalsaZo.Atlas.Common.PCL.Report
{
    public class Style
    {
        public Style(int lineNo, string styleName)
        {
            _lineNo = lineNo;
            _styleName = styleName;
        }
        public Style(int lineNo, string styleName, bool totalRow)
        {
            _lineNo = lineNo;
            _styleName = styleName;
            _totalRow = totalRow;
        }
        private int _lineNo;
        private string _styleName;
        public int LineNo
        {
            get { return _lineNo; }
            set { _lineNo = value; }
        }
        public string StyleName
        {
            get { return _styleName; }
        }

        private bool _totalRow;

        public bool TotalRow
        {
            get
            {
                return _totalRow;
            }
        }
        
        
    }
}
