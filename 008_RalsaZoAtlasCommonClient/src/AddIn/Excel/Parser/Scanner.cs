/*
 * Each Scan call returns the next token and advances the Buffer it was given, so callers call it
 * until kind 0 comes back. A token's val keeps its quotes and escapes as written.
 */
using System.Text;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    /// <summary>
    /// Scanner of ParameterParser. Token kinds: 0 EOF, 1 text ("..." with "" escapes), 2 argToken
    /// (run of characters other than ( ) , " and white space), 3 "(", 4 ")", 5 ",", 6 no symbol
    /// (an unterminated text). White space between tokens is skipped.
    /// </summary>
    public class Scanner
    {
        private const int NoSym = 6;
        private readonly Buffer _buffer;

        public Scanner(Buffer buffer)
        {
            _buffer = buffer;
        }

        public Token Scan()
        {
            while (_buffer.Peek() != Buffer.EOF && char.IsWhiteSpace((char)_buffer.Peek())) _buffer.Read();

            // All input counts as one line: pos and charPos are the offset of the token's first
            // non-blank character, and col is that offset plus one.
            var token = new Token { pos = _buffer.Pos, charPos = _buffer.Pos, col = _buffer.Pos + 1, line = 1 };
            var val = new StringBuilder();
            int ch = _buffer.Read();
            switch (ch)
            {
                case Buffer.EOF: token.kind = 0; break;
                case '(': token.kind = 3; val.Append('('); break;
                case ')': token.kind = 4; val.Append(')'); break;
                case ',': token.kind = 5; val.Append(','); break;
                case '"':
                    val.Append('"');
                    token.kind = NoSym;
                    while ((ch = _buffer.Read()) != Buffer.EOF)
                    {
                        val.Append((char)ch);
                        if (ch != '"') continue;
                        // A quote followed by another quote is an escape, and both are kept; any
                        // other quote ends the text, so "a""b" gives kind 1 with val "a""b".
                        if (_buffer.Peek() != '"') { token.kind = 1; break; }
                        val.Append((char)_buffer.Read());
                    }
                    break;
                default:
                    token.kind = 2;
                    val.Append((char)ch);
                    // Peek, not Read, so the character that ends the run stays in the buffer for
                    // the next Scan.
                    while ((ch = _buffer.Peek()) != Buffer.EOF && "(),\"".IndexOf((char)ch) < 0 && !char.IsWhiteSpace((char)ch))
                        val.Append((char)_buffer.Read());
                    break;
            }
            token.val = val.ToString();
            return token;
        }
    }
}
