/*
 * Recursive-descent parser for one balanced, parenthesized argument list, fed by a Scanner over a
 * UnicodeBuffer. Parse(string, int?) positions the buffer, runs the grammar, and returns a record
 * for every parenthesis pair in the first top-level group, outermost first. Each record holds the
 * start and end of its comma-separated arguments. Semantic actions keep two stacks, one of open
 * parenthesis records and one of pending argument starts, so arguments of nested calls attach to
 * the innermost open pair. Syntax errors are written to the error stream and don't stop parsing.
 */
using System.Collections.Generic;
using System.IO;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser
{
    using System;



    public class ParameterParser {
	/// <summary>
	/// Token kinds match the messages in Errors.SynErr: 0 end of input, 1 text, 2 argToken, 3 "(",
	/// 4 ")", 5 ",", and 6.
	/// </summary>
	public const int _EOF = 0;
	public const int _text = 1;
	public const int _argToken = 2;
	public const int maxT = 6;

	const bool T = true;
	const bool x = false;
	const int minErrDist = 2;
	
	public Scanner scanner;
	public Errors  errors;

	public Token t;    // last recognized token
	public Token la;   // lookahead token
	/// <summary>
	/// Counts tokens consumed since the last error. A new error is reported only after at least
	/// two, which stops one bad token from producing a cascade of messages.
	/// </summary>
	int errDist = minErrDist;

	
	private Stack<int> ArgumentStartIndiceStack { get; } = new Stack<int>();
	private Stack<ParameterParserResult> ParameterResultStack { get; } = new Stack<ParameterParserResult>();
	private List<ParameterParserResult> Results { get; set; } = new List<ParameterParserResult>();



	public ParameterParser(Scanner scanner) {
		this.scanner = scanner;
		errors = new Errors();
	}

	void SynErr (int n) {
		if (errDist >= minErrDist) errors.SynErr(la.line, la.col, n);
		errDist = 0;
	}

	public void SemErr (string msg) {
		if (errDist >= minErrDist) errors.SemErr(t.line, t.col, msg);
		errDist = 0;
	}
	
	void Get () {
		for (;;) {
			t = la;
			la = scanner.Scan();
			// Kinds above maxT are not grammar tokens and are skipped, while t keeps the last
			// accepted token.
			if (la.kind <= maxT) { ++errDist; break; }

			la = t;
		}
	}

	void Expect (int n) {
		if (la.kind==n) Get(); else { SynErr(n); }
	}
	
	bool StartOf (int s) {
		return set[s, la.kind];
	}
	
	void ExpectWeak (int n, int follow) {
		if (la.kind == n) Get();
		else {
			SynErr(n);
			while (!StartOf(follow)) Get();
		}
	}


	bool WeakSeparator(int n, int syFol, int repFol) {
		int kind = la.kind;
		if (kind == n) {Get(); return true;}
		else if (StartOf(repFol)) {return false;}
		else {
			SynErr(n);
			while (!(set[syFol, kind] || set[repFol, kind] || set[0, kind])) {
				Get();
				kind = la.kind;
			}
			return StartOf(syFol);
		}
	}

	
	void Excel() {
		Parenthesis_Content();
		// After the first balanced group, every remaining token up to the end of input is consumed
		// without being recorded, so later parentheses produce no results.
		while (StartOf(1)) {
			Get();
		}
	}

	void Parenthesis_Content() {
		Expect(3);
		StartParenthesis();
		ParamList();
		Expect(4);
		EndParenthesis();
	}

	void ParamList() {
		StartArg();
		Atom();
		EndArg();
		while (la.kind == 5) {
			Get();
			StartArg();
			Atom();
			EndArg();
		}
	}

	/// <summary>
	/// Param covers nested groups, so a run such as SUM followed by (B1) stays one argument.
	/// </summary>
	void Atom() {
		Param();
		while (la.kind == 1 || la.kind == 2 || la.kind == 3) {
			Param();
		}
	}

	void Param() {
		if (la.kind == 1) {
			Get();
		} else if (la.kind == 2) {
			Get();
		} else if (la.kind == 3) {
			Parenthesis_Content();
		} else SynErr(7);
	}



	public void Parse() {
		la = new Token();
		// A dummy first lookahead lets Get shift it into t and load the real first token.
		la.val = "";		
		Get();
		Excel();
		Expect(0);

	}
	
	/// <summary>
	/// Row 0 holds only end of input, and row 1 holds every grammar token kind except end of input.
	/// </summary>
	static readonly bool[,] set = {
		{T,x,x,x, x,x,x,x},
		{x,T,T,T, T,T,T,x}

	};

	
	void StartArg()
	{
	    // la is the first token of the argument and is not yet consumed, so its position is the
	    // argument's start.
	    ArgumentStartIndiceStack.Push(la.pos);
	}

	void EndArg()
	{
	    // t is the last consumed token of the argument, so the end is exclusive. An argument "ab"
	    // at position 5 gives the range 5 to 7.
	    var end = t.pos + t.val.Length;
	    var async = ArgumentStartIndiceStack.Pop();
	    // The argument goes to the innermost open parenthesis, which is on top of the stack.
	    ParameterResultStack.Peek().Arguments.Add(new TextRange(async, end, Input));
	}

	public static List<ParameterParserResult> Parse(string input, int? startAt)
	{
	    UnicodeBuffer buffer = new UnicodeBuffer(input);

	    if (startAt.HasValue)
	    {
	        // The buffer is positioned before the Scanner is built over it. A null startAt reads
	        // from the beginning.
	        buffer.Pos = startAt.Value;
	    }

	    using (MemoryStream errorStream = new MemoryStream())
	    {
	        // The initializer runs after the constructor and replaces the error stream on the
	        // Errors object the constructor created, so messages go to memory instead of the
	        // console.
	        var parser = new ParameterParser(new Scanner(buffer))
	        {
	            Input = input,
	            errors = { errorStream = new StreamWriter(errorStream) }
	        };

	        parser.Parse();
	        errorStream.Position = 0;
	        var errorLog = new StreamReader(errorStream).ReadToEnd();

	        // Results are returned whether or not errors were logged.
	        return parser.Results;
	    }
	}

	string Input { get; set; }

	void StartParenthesis()
	{
	    var args = new ParameterParserResult();
	    // t is the "(" just matched, so StartIndex is its position.
	    args.StartIndex = t.pos;
	    ParameterResultStack.Push(args);
	}

	void EndParenthesis()
	{
	    var args = ParameterResultStack.Pop();
	    // EndIndex is the position just after the ")", so a range ends with it.
	    args.EndIndex = t.pos + 1; // t is the ")" that was just matched.
	    // Inserting at the front means a group that closes later comes earlier. For f(g(x)), g
	    // closes first, so the list ends up as [f, g].
	    Results.Insert(0, args);
	}
} // end Parser

public class ParameterParserResult
{
    public List<TextRange> Arguments { get; } = new List<TextRange>();
    public int StartIndex { get; set; }
    public int EndIndex { get; set; }

    public override string ToString()
    {
        return $"{Arguments.Count} arguments";
    }
}

    public class Errors {
	/// <summary>
	/// Incremented for syntax and semantic errors but not for warnings.
	/// </summary>
	public int count = 0;                                    // number of errors detected
	public System.IO.TextWriter errorStream = Console.Out;   // error messages go to this stream
	public string errMsgFormat = "-- line {0} col {1}: {2}"; // 0=line, 1=column, 2=text
	
	public virtual void SynErr (int line, int col, int n) {
		string s;
		switch (n) {
			case 0: s = "EOF expected"; break;
			case 1: s = "text expected"; break;
			case 2: s = "argToken expected"; break;
			case 3: s = "\"(\" expected"; break;
			case 4: s = "\")\" expected"; break;
			case 5: s = "\",\" expected"; break;
			case 6: s = "??? expected"; break;
			case 7: s = "invalid Param"; break;

			default: s = "error " + n; break;
		}
		errorStream.WriteLine(errMsgFormat, line, col, s);
		count++;
	}

	public virtual void SemErr (int line, int col, string s) {	
		errorStream.WriteLine(errMsgFormat, line, col, s);
		count++;
	}
	
	public virtual void SemErr (string s) {
		errorStream.WriteLine(s);
		count++;
	}
	
	public virtual void Warning (int line, int col, string s) {	
		errorStream.WriteLine(errMsgFormat, line, col, s);
	}
	
	public virtual void Warning(string s) {
		errorStream.WriteLine(s);
	}
} // Errors

public class FatalError: Exception {
	public FatalError(string m): base(m) {}
}
}
