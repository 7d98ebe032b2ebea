/*
 * Turns a Tokenizer token list into an Expression tree by recursive descent. ParseExpression reads
 * an optional prefix function, then a name or constant with an optional bracketed argument list,
 * then an optional suffix, then an optional infix function whose right side is parsed recursively.
 * The two LevelSort methods then rotate nodes by comparing Level values. All reading methods share
 * the _Pos cursor, and Parse resets it, so each parse starts fresh.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace ALBELOR.Math {
/// <summary>
/// Summary description for Parser.
/// </summary>
public class Parser
{

	private const string tabchar = "\t";
	private const string marker = "§";
	private int _Pos;
	private ArrayList _Tokens;
	private string seqseparatorchar;
	protected FunctionList _Functions;
	private CultureInfo _Culture;

	public Parser(CultureInfo culture) {
		_Culture=culture;
		seqseparatorchar=_Culture.TextInfo.ListSeparator;
		_Functions=Function.SmallSet;
	}
	public Parser():this(CultureInfo.CurrentCulture) {
	}
	
	public static Expression ParseExpr(string s) {
		Parser parser=new Parser();
		return parser.Parse(s);
	}
	public static Expression ParseExpr(string s,CultureInfo culture) {
		Parser parser=new Parser(culture);
		return parser.Parse(s);
	}

	/// <summary>
	/// Throws when tokens remain after one expression, for example the stray ")" in "a)", because
	/// ParseExpression stops at a closing brace.
	/// </summary>
	public Expression Parse(ArrayList toks) {
		_Tokens=toks;
		_Pos=0;
		Expression x=ParseExpression();
		if (_Pos<toks.Count) {
			throw ParseException("Nicht erkennbare Ausdrucksteile");
		}
		return x;
	}
	public Expression Parse(string s) {
		Tokenizer tok=new Tokenizer(s,_Culture);
		return Parse(tok.Tokens);
	}
	private object GetToken() {
		object result=PeekToken();
		if (result!=null) {
			_Pos++;
		}
		return result;
	}
	private object PeekToken() {
		if (_Pos>=_Tokens.Count) {
			return null;
		}
		return _Tokens[_Pos];
	}
	private void StepBack() {
		if (_Pos>0) _Pos--;
	}
	/// <summary>
	/// A token naming a known function becomes that function; otherwise a decimal token becomes a
	/// numeric constant, a Literal a string constant, and anything else a variable; constants keep
	/// their value in _VarVal.
	/// </summary>
	private Expression ParseNameExp() {
		object val=null;
		object token=GetToken();
		Function func=_Functions.Find(token as string, Notations.Function);
		if (func==null) {
			if (token is decimal) {
				func=Function.DecimalConstant;
				val=(decimal) token;
			} else if (token is Literal) {
				func=Function.StringConstant;
				val=token.ToString();
			} else {
				func=Function.Variable;
			}
		}
		return new Expression(token,func){ _VarVal=val};
	}
	/// <summary>
	/// A name followed by a bracket group, as in f(x;y), takes the group as Parts, and a plain
	/// variable so followed becomes a user function.
	/// </summary>
	private Expression ParseSimpleExp() {
		Expression top=ParseNameExp();
		top.Parts=ParseBraceSeq();
		if (top.Parts!=null && top.Function==Function.Variable) {
			top.Function=Function.UserFunction;
		}
		return top;
	}
	private void ShowTokens() {
		Trace.WriteLine(CurrentTokens(null));
	}
	private string CurrentTokens(string msg) {
		StringBuilder b=new StringBuilder(msg);
		if (msg!=null) {
			b.Append(Environment.NewLine);
		}
		for(int i=_Pos-20;i<_Pos+20;++i) {
			if (i==_Pos) {
				b.Append(" §§");
			}
			if (i>=0 && i<_Tokens.Count) {
				b.Append(" "+_Tokens[i]);
			}
		}
		return b.ToString();
	}
	const string openingbrace="([{";
	const string closingbrace=")]}";
	const char nulchar='\0';
	
	public static char MatchingBrace(object openobj) {
		if (openobj==null) {
			return nulchar;
		}
		string open=openobj.ToString();
		int i=openingbrace.IndexOf(open);
		if (i<0) return nulchar;
		return closingbrace[i];
	}
	/// <summary>
	/// End of input counts as a closing brace, so sequences stop there; a Literal never does, so a
	/// quoted ")" stays data.
	/// </summary>
	private bool IsCloseBrace(object tok) {
		if (tok==null) {
			return true;
		}
		if (tok is Literal) {
			return false;
		}
		return closingbrace.IndexOf(tok.ToString())>=0;
	}
	private bool IsSeqSeparator(string tok) {
		return tok==seqseparatorchar;
	}
	/// <summary>
	/// Returns null when no opening brace follows; otherwise consumes it, reads the sequence and
	/// requires the matching close, stepping back so the error context points at the wrong token.
	/// </summary>
	private ArrayList ParseBraceSeq() {
		char rclose=Parser.MatchingBrace(PeekToken());
		if (rclose==nulchar) {
			// no braces
			return null;
		}
		GetToken();
		ArrayList res=ParseSequence();
		object close=GetToken();
		if (!rclose.ToString().Equals(close)) {
			StepBack();
			throw ParseException(rclose + " oder Komma/Semikolon erwartet");
		}
		return res;
	}
	/// <summary>
	/// When the right operand's Level is not above this node's, rotates: for a-(b-c) with equal
	/// levels, this node keeps b as its right side and becomes the left side of the former right
	/// node, giving (a-b)-c. The moved node is then sorted again the same way.
	/// </summary>
	private Expression BinaryLevelSort(Expression expr) {
		if (expr.Parts==null || expr.Parts.Count<2) {
			return expr;
		}
		Expression rhs=expr.Rhs;
		if (rhs.Level>expr.Level) {
			return expr;
		}
		expr.Rhs=rhs.Lhs;
		rhs.Lhs=BinaryLevelSort(expr);
		return rhs;
	}
	/// <summary>
	/// Applies the same rotation to prefix and suffix nodes whose operand has a right side, unless
	/// the operand's Level is higher or this node is a parenthesis, which keeps its whole content.
	/// </summary>
	private Expression UnaryLevelSort(Expression expr) {
		if (expr.Parts==null || (object)expr.Lhs.Rhs==null) {
			return expr;
		}
		if (expr.Lhs.Level>expr.Level) {
			return expr;
		}
		if (expr.Function is Parenthesis) {
			return expr;
		}
		Expression lhs=expr.Lhs;
		expr.Lhs=lhs.Lhs;
		lhs.Lhs=UnaryLevelSort(expr);
		return lhs;
	}
	private Expression ParseExpression() {
		if (EndOfFile()) {
			return null;
		}
		Expression result;
		Function func;
		object token=PeekToken();
		if (token==null) {
			return null;
		}
		if (IsCloseBrace(token)) {
			return null;
		}
		if (token==Token.ListSeparator) {
			return null;
		}
		if (token.Equals(",")) {
			return null;
		}
		func=_Functions.Find(token, Notations.Prefix);
		if (func!=null) {
			GetToken();
			result=new Expression(token,func,ParseExpression());

			// A prefix that is an opening brace must be followed by its matching close after the
			// inner expression.
			char rclose=Parser.MatchingBrace(token);
			if (rclose!=nulchar) {
				ParseToken(rclose.ToString());
			}
			if ((object)result.Lhs==null) {
				throw ParseException("Fehlende linke Seite für " + result.ToString());
			}
			result=UnaryLevelSort(result);
		} else {
			result=ParseSimpleExp();
		}
		token=PeekToken();
		func=_Functions.Find(token,Notations.Suffix);
		if (func!=null) {
			GetToken();
			result=new Expression(token,func,result);
			result=UnaryLevelSort(result);
			token=PeekToken();
		}
		func=_Functions.Find(token, Notations.Infix);
		if (func!=null) {
			GetToken();
			result=new Expression(token, func, result, ParseExpression());
			if ((object)result.Rhs==null) {
				throw ParseException("Fehlende rechte Seite für "+result.ToString());
			}
			result=BinaryLevelSort(result);
		}
		return result;
	}
	/// <summary>
	/// Collects expressions separated by the list-separator token or a literal comma. Empty slots
	/// are skipped, and the loop ends at end of input or at a closing brace, which is left for the
	/// caller.
	/// </summary>
	private ArrayList ParseSequence() {
		ArrayList list=new ArrayList();
		while (true) {
			Expression expr=ParseExpression();
			if ((object)expr!=null) {
				list.Add(expr);
			}
			object sep=PeekToken();
			if (sep==null) {
				break;
			}
			if (sep==Token.ListSeparator) {
				GetToken();
			} else if (sep.Equals(",")) {
				GetToken();
			} else if (IsCloseBrace(sep)) {
				break;
			}
		}		
		return list;
	}
	private Exception ParseException(string msg) {
		return new Exception(CurrentTokens(msg));
	}
	private bool EndOfFile() {
		return (PeekToken()==null);
	}
	private void ParseToken(object tok) {
		if (tok.Equals(GetToken())) {
			return;
		}
		StepBack();
		throw ParseException(tok+" erwartet");
	}

}
}
