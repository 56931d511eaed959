namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser {
//-----------------------------------------------------------------------------------
// Token
//-----------------------------------------------------------------------------------
public class Token {
	public int kind;    // token kind
	/// <summary>
	/// Offset into the buffer, which for UnicodeBuffer is the same as the string index.
	/// </summary>
	public int pos;     // token position in the source text (starting at 0)
	public int charPos;  // token position in characters in the source text (starting at 0)
	public int col;     // token column (starting at 1)
	public int line;    // token line (starting at 1)
	public string val;  // token value
	public Token next;  // Tokens are kept in linked list
}

} // end namespace
