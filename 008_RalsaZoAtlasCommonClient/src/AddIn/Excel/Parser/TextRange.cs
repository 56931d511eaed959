namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    /// <summary>
    /// A span [Start, End) of the text it was found in; End is exclusive.
    /// </summary>
    public class TextRange
    {
        public TextRange(int start, int end, string input)
        {
            Start = start;
            End = end;
            Input = input;
        }

        public int Start { get; }

        public int End { get; }

        private string Input { get; }

        public string GetText(string text)
        {
            return text.Substring(Start, End - Start);
        }

        /// <summary>
        /// Returns text with this span replaced by replacement.
        /// </summary>
        public string ReplaceText(string text, string replacement)
        {
            return text.Substring(0, Start) + replacement + text.Substring(End);
        }

        public override string ToString()
        {
            return $"[{Start},{End}) {GetText(Input)}";
        }
    }
}
