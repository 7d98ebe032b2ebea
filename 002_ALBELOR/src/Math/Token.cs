/*
 * Splits expression text into tokens for Parser: decimal values for numbers, Literal objects for
 * quoted strings, plain strings for identifiers and symbols, and the shared Token.ListSeparator
 * object for the culture's list separator. Tokenizer scans the text once. At each position it
 * tries number, string, symbol and identifier in that order, and skips any character none of them
 * takes, such as whitespace.
 */
namespace ALBELOR.Math {
using System;
using System.Collections;
using System.Globalization;
using System.Text;

/// <summary>
/// Summary description for Token.
/// </summary>
public class Token {

	public Token()
	{
	}
	/// <summary>
	/// Single shared instance; the parser tests for it by reference, so every list-separator token
	/// must be this object.
	/// </summary>
	static public Token ListSeparator=new Token();
}
/// <summary>
/// Wraps quoted text so it stays distinct from identifier and symbol tokens, which are plain
/// strings; two Literals are equal when their contents are.
/// </summary>
public class Literal {
	public Literal(string content) {
		Content=content;
	}
	public override string ToString() {
		return Content;
	}
	public override bool Equals(object obj) {
		if (obj is Literal) {
			return Content==((Literal)obj).Content;
		}
		return base.Equals (obj);
	}
	public override int GetHashCode() {
		return Content.GetHashCode();
	}

	private string Content;
}

class Tokenizer {
	public Tokenizer(string s, CultureInfo culture)
	{
		_Culture=culture;
		listseparator=culture.TextInfo.ListSeparator;
		NumberFormatInfo ninfo=culture.NumberFormat;
		decimalseparator=ninfo.NumberDecimalSeparator[0];
		// Two trailing nul characters end the scan and let Current and Next look one character
		// ahead without running past the text.
		_Text=s+Tokenizer.nulchar+Tokenizer.nulchar;
		_Pos=-1;
		MoveNext();
		Tokens=new ArrayList();
		Parse();
	}
	private void MoveNext() {
		_Pos++;
	}
	private char Current {
		get { return _Text[_Pos]; }
	}
	private char Next {
		get { return _Text[_Pos+1]; }
	}
	static private bool IsIdentChar(char c) {
		return !IsNul(c) && !IsSymbol(c) && !IsSpace(c) && !IsStrSep(c);
	}
	public void Parse() {
		while (!IsNul(Current)) {
			if (!ParseNumber() && !ParseString() && !ParseSymbol() && !ParseIdent()) {
				MoveNext();
			}
		}
	}
	private bool ParseIdent() {
		if (!IsIdentChar(Current)) return false;
		StringBuilder str=new StringBuilder();
		while (IsIdentChar(Current)) {
			str.Append(Current);
			MoveNext();
		}
		Tokens.Add(str.ToString());
		return true;
	}
	/// <summary>
	/// A number starts with a digit, or with the decimal separator followed by a digit. If the core
	/// scan fails, the cursor is restored so the later parsers see the same text; "12abc" therefore
	/// ends up as one identifier.
	/// </summary>
	private bool ParseNumber() {
		if (!(char.IsDigit(Current) 
				|| (Current==decimalseparator && char.IsDigit(Next)))) {
			return false;
		}
		int pos=_Pos;
		string number=ParseNumberCore();
		if (number!=null) {
			Tokens.Add(decimal.Parse(number,NumberStyles.Number|NumberStyles.AllowExponent,_Culture));
			return true;
		}
		_Pos=pos;
		return false;
	}
	/// <summary>
	/// A leading separator gets a 0 in front, so ".5" becomes "0.5". A second separator, a
	/// separator after an exponent, an e not followed by a sign or digit, or an identifier
	/// character right after the digits each reject the number.
	/// </summary>
	private string ParseNumberCore() {
		StringBuilder s=new StringBuilder();

		if (Current==decimalseparator) {
			s.Append('0');
		}
		bool noSepYet=true;
		while (true) {
			char c=Current;
			if (!Char.IsDigit(c)) {
				if (c==decimalseparator) {
					if (!noSepYet) {
						return null;
					}
					noSepYet=false;
				} else if (c=='e' || c=='E') {
					s.Append(c);
					MoveNext();
					c=Current;
					switch (c) {
						case '+':
						case '-':
							break;
						default:
							if (!Char.IsDigit(c)) {
								return null;
							}
							break;
					}
					noSepYet=false;
				} else {
					if (IsIdentChar(c)) {
						return null;
					}
					return s.ToString();
				}
			}
			s.Append(c);
			MoveNext();
		}
	}
	/// <summary>
	/// Reads up to the matching quote; a doubled quote inside stands for one, so 'it''s' yields
	/// it's. Reaching the end first throws with the start position.
	/// </summary>
	private bool ParseString() {
		char c1=Current;
		if (!IsStrSep(c1)) {
			return false;
		}
		int start=_Pos;
		StringBuilder s=new StringBuilder();
		char close=c1;
		MoveNext();
		while (true) {
			c1=Current;
			if (IsNul(c1)) {
				throw new Exception("unexpected end of string starting at "
					+start+" - expected "+close);
			}
			if (c1==close) {
				MoveNext();
				if (Current!=close) break;
			}
			s.Append(c1);
			MoveNext();
		}
		Tokens.Add(new Literal(s.ToString()));
		return true;
	}
	private bool ParseSymbol() {
		char c1=Current;
		if (!IsSymbol(c1)) {
			return false;
		}
		string result=c1.ToString();
		MoveNext();
		char c2=Current;
		if (IsCombination(c1,c2)) {
			result+=c2;
			MoveNext();
		}
		

		// Compared after any two-character combination is formed, so only a one- or two-character
		// separator can match.
		if (result==listseparator) {
			Tokens.Add(Token.ListSeparator);
		} else {
			Tokens.Add(result);
		}
		
		return true;
	}
	static private bool IsCombination(char c,char d) {
		if (c=='>' && d=='=') return true;
		if (c=='<' && d=='=') return true;
		return (c=='<' && d=='>');
	}

	static private bool IsNul(char c) {
		return c==nulchar;
	}
	static private bool IsSpace(char c) {
		return (" \t\r\n"+nulchar+"§").IndexOf(c)>=0;
	}
	static private bool IsSymbol(char c) {
		return ("()+-*/=^<>!,.;[]{}%").IndexOf(c)>=0;
	}
	static private bool IsStrSep(char c) {
		return ("\"'").IndexOf(c)>=0;
	}
	static public bool IsString(string s) {
		if (s==null) {
			return false;
		}
		if (s.Length==0) {
			return false;
		}
		return IsStrSep(s[0]);
	}

	private const char nulchar='\0';

	private string _Text;
	private int _Pos;
	public ArrayList Tokens;
	private CultureInfo _Culture;
	private char decimalseparator;
	private string listseparator;
}
}
