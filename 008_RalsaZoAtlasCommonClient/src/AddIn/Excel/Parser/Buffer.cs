/*
 * Supplies characters one at a time from a string through a movable position, returning EOF past
 * the end. Peek and GetString move the position and then put it back.
 */
using System;


namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser {
//-----------------------------------------------------------------------------------
// Buffer
//-----------------------------------------------------------------------------------
public abstract class Buffer {
	/// <summary>
	/// One past the largest char value, so EOF can't equal any character that is read.
	/// </summary>
	public const int EOF = char.MaxValue + 1;

	public abstract int Read ();
	public abstract int Peek ();

	public abstract int Pos { get; set; }
}

public class UnicodeBuffer: Buffer {
	string _str;

	public UnicodeBuffer(string str) 
    {
	    _str = str;
		Pos = 0;
    }

	public override int Read () {
	    return Pos < _str.Length ? _str[Pos++] : EOF;
    }

	public override int Peek () {
		var curPos = Pos;
		var ch = Read();
		Pos = curPos;
		return ch;
    }

	public string GetString (int beg, int end) {
		var len = 0;
		var buf = new char[end - beg];
		var oldPos = Pos;
		Pos = beg;
		while (Pos < end) buf[len++] = (char) Read();
		Pos = oldPos;
		return new String(buf, 0, len);
    }
	
	public override int Pos { get; set; }
}

} // end namespace
