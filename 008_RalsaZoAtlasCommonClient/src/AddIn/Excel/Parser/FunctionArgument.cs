/*
 * Pairs an argument's source range in the formula with its resolved text. ToString shows both for
 * inspection.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    public class FunctionArgument
    {
        public FunctionArgument(TextRange range, string text)
        {
            Range = range;
            Text = text;
        }

        public TextRange Range { get; set; }
        public string Text { get; set; }

        public override string ToString()
        {
            return $"{Text} ({Range})";
        }
    }
}
