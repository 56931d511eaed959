/*
 * Holds one source row, tagged with its zero-based position and the text of the value it is
 * grouped by. Journal rows fill Header and Line, other rows fill Data, and the pair that a
 * constructor doesn't set stays null.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter
{
    using System.Collections.Generic;

    public class GroupResult
    {
        public string GroupByValue { get; set; }

        public Dictionary<string, object> Header { get; set; }

        public Dictionary<string, object> Line { get; set; }

        public Dictionary<string, object> Data { get; set; }

        public int Index { get; set; }

        public GroupResult(int index, object groupByValue, Dictionary<string, object> header, Dictionary<string, object> line)
            : this(index, groupByValue)
        {
            Header = header;
            Line = line;
        }

        public GroupResult(int index, object groupByValue, Dictionary<string, object> data)
            : this(index, groupByValue)
        {
            Data = data;
        }

        private GroupResult(int index, object groupByValue)
        {
            Index = index;
            // A null group value is stored as string.Empty, so rows with a null value and rows
            // with an empty string end up in the same group.
            GroupByValue = (groupByValue ?? string.Empty).ToString();
        }
    }
}
