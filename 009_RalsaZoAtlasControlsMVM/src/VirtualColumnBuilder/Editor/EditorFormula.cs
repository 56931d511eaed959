/*
 * Finds variable references written as digits inside double square brackets, such as "[[3]]", in
 * editor text. It either lists them as tokens or rewrites each one through a callback. A token
 * records the start, the inclusive end, the matched text and the parsed index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor
{
  public static class EditorFormula
  {
    public class EditorVariableToken
    {
      public EditorVariableToken(int startIndex, int length, string text, int variableIndex)
      {
        this.StartIndex = startIndex;
        this.Length = length;
        this.Text= text;
        this.VariableIndex = variableIndex;
      }
      public int StartIndex { get; }
      int Length { get; }
      public int EndIndex
      {
        get
        {
          // The end is inclusive: "[[12]]" starting at 5 has length 6, giving 5+6-1 = 10.
          return this.StartIndex + this.Length - 1;
        }
      }
      public String Text { get;  }
      public int VariableIndex { get; private set; }
    }

    public static IEnumerable<EditorVariableToken> MatchVariableTokens(String text)
    {
      // The query is lazy, so the regex runs on each enumeration; Int32.Parse throws
      // OverflowException for a digit run beyond int range.
      var matches = (ReferenceRegex.Matches(text)).Cast<Match>()
       .Select(match => new { match = match, variableRefIndex = Int32.Parse(match.Groups["index"].Value) })
       .Select(a =>
       {
         return new EditorVariableToken(a.match.Index, a.match.Length, a.match.Value, a.variableRefIndex);
       });
      return matches;
    }

    private static Regex ReferenceRegex { get
      {
        return new Regex(@"\[\[(?<index>\d+)\]\]");
      }
    }

    public static String Replace(String formula, Func<EditorVariableToken, string> callback)
    {
      // The callback's result replaces the whole match, brackets included; returning Text leaves
      // that reference unchanged.
      return ReferenceRegex.Replace(formula, (match) =>
      {
        var variableRefIndex = Int32.Parse(match.Groups["index"].Value);
        var sub = new EditorVariableToken(match.Index, match.Length, match.Value, variableRefIndex);
        return callback(sub);
      });
    }
  }
}
