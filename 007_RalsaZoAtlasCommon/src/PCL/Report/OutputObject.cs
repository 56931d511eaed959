/*
 * Describes one piece of report output as a kind from OutputObjectType plus an integer i, both
 * fixed at construction. What i refers to is left to the callers.
 */
namespace RalsaZo.Atlas.Common.PCL.Report
{
    public class OutputObject
    {
        public enum OutputObjectType
        {
            Paragraph,
            ListObject,
            BlankLine,
            GroupTotal,
            PageBreak
        }

        public OutputObject(OutputObjectType outputType, int i)
        {
            _outputType = outputType;
            _i = i;
        }

        private int _i;
        private OutputObjectType _outputType;

        public OutputObjectType OutputType
        {
            get { return _outputType; }
        }

        public int i
        {
            get { return _i; }
        }
    }
}
