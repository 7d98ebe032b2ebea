using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Globalization;

namespace ALBELOR.Math
{
	/// <summary>
	/// Node of a formula tree: Function decides how it evaluates and prints, Parts holds the child
	/// nodes, and leaves keep their value in _VarVal.
	/// </summary>
	public class Expression: System.Collections.IEnumerable
	{
		public Function Function = Function.Constant;
		public object Token;
		internal object _VarVal;
		public ArrayList Parts;
		public int Level;
		public object Tag;

		public Expression()
		{
		}

		public Expression(Function func)
		{
			Function = func;
		}
		
		public Expression(object token, Function func)
		{
			Token = token;
			Function = func;
			// A null function gets the highest level, so Format never puts such a node in braces.
			Level = func==null ? Int32.MaxValue : func.Level;
		}

		public Expression(object token, Function func, Expression lhs): this(token, func)
		{
			Lhs = lhs;
		}

		public Expression(object token, Function func, Expression lhs, Expression rhs): this(token, func, lhs)
		{
			Rhs = rhs;
		}

		public string VarName	{ get { return ((string)Token).ToLower(); } }
		/// <summary>
		/// Throws unless the function accepts a value (constants and variables), so an operator
		/// node never receives a stray value.
		/// </summary>
		public object VarVal	{ get { return _VarVal; } set { if (Function==null) throw new Exception("no function given"); if (!Function.AcceptsVarVal) throw new Exception("cannot set VarVal on this function"); _VarVal = value; } }
		
		// read-only val property
		public object Val	
		{ 
			get 
			{ 
				if (Function!=null)
					return Function.Eval(this);
				throw new Exception("missing function for expression "+ToString());
			} 
		}

		public DateTime ValDateTime 
		{ 
			get
			{
				object v = Val;
				if (v is DateTime) { return (DateTime)v; }
				// Any value that is not already a DateTime goes through Convert.ChangeType, which
				// throws if the type cannot be converted.
				return (DateTime)Convert.ChangeType(v, typeof(DateTime));
			}
		}

		public string ValString
		{
			get
			{
				object v = Val;
				if (v is string) return (string)v;
				if (v==null) return null;
				return v.ToString();
			}
		}

		public int ValInt
		{
			get
			{
				return Function.ToInt(Val);
			}
		}

		public decimal ValDec
		{
			get
			{
				return Function.ToDecimal(Val);
			}
		}

		public bool ValBool
		{
			get
			{
				object v = Val;
				if (v!=null)
				{
					if (v is bool) return (bool)v;
					if (v is decimal) return ((decimal)v)!=0;
					if (v is int) return ((int)v)!=0;
					// Only the strings "true" and "false" are accepted, in any letter case; any
					// other text makes Boolean.Parse throw rather than give false.
					if (v is string) return  Boolean.Parse((string)v);
				}
				// A null value, or a type not handled above such as DateTime, counts as false.
				return false;
			}
		}

		private class EmptyClass {}
		/// <summary>
		/// Marker that stands for a null variable value in GetVariables, because a null entry in
		/// the dictionary reads the same as an absent key.
		/// </summary>
		private static readonly object EmptyVal = new EmptyClass();
		public static Expression Empty;

		/// <summary>
		/// Returned by the indexer for an index beyond Parts; it has no value, so evaluating it
		/// gives null.
		/// </summary>
		public static Expression None = new Expression();

		private static readonly Function _ExprList = new ExprList();
		private static readonly Function _Like = new Like();
		private static readonly Function _Equal = new Equal ();
		private static readonly Function _NotEqual = new NotEqual();
		private static readonly Function _Greater = new Greater();
		private static readonly Function _Less = new Less();
		private static readonly Function _GreaterEqual = new GreaterEqual();
		private static readonly Function _LessEqual = new LessEqual();
		private static readonly Function _Not = new Not();
		private static readonly Function _BitNot = new BitNot();
		private static readonly Function _And = new And();
		private static readonly Function _Or = new Or();
		private static readonly Function _Divide = new Divide();
		private static readonly Function _Multiply = new Multiply();
		private static readonly Function _Plus = new Plus();
		private static readonly Function _Minus = new Minus();

		/// <summary>
		/// Sets each variable from vars by its lower-cased name; a name that is not a key, or
		/// the EmptyVal marker that GetVariables put in, gives null.
		/// </summary>
		private void SetVariables(IDictionary vars)
		{
			if (IsVar)
			{
				object val = vars[VarName];
				_VarVal = val==EmptyVal ? null : val;
			}
			else if (Parts!=null)
			{
				foreach (Expression expr in Parts)
				{
					expr.SetVariables(vars);
				}
			}
		}

		private void GetVariables(IDictionary vars)
		{
			if (IsVar)
			{
				string varName = VarName;
				// Null values become EmptyVal, so the next occurrence of the same name finds the
				// entry and is not added a second time.
				object varVal = (VarVal==null) ? EmptyVal : VarVal;

				object cvarVal = vars[varName];
				if (cvarVal==null)
				{
					vars.Add(varName, varVal);
				}
				else if (varVal!=cvarVal) 
				{
					throw new Exception("differing var value for "+Token+": "+varVal+" <> "+cvarVal);
				}
			}
			else if (Parts!=null)
			{
				foreach (Expression expr in Parts)
				{
					expr.GetVariables(vars);
				}
			}
		}

		/// <summary>
		/// Variables list of Expression
		/// </summary>
		public IDictionary Variables
		{
			get
			{
				ListDictionary vars = new ListDictionary();
				GetVariables(vars);
				return vars;
			}
			set
			{
				SetVariables(value);
			}
		}

		/// <summary>
		/// Empty is assigned here and not where it is declared because the VarVal setter checks the
		/// function first, and the function has to be set before the value.
		/// </summary>
		static Expression()
		{
			Empty = new Expression();
			Empty.Function = Function.DecimalConstant;
			Empty.VarVal = Decimal.Zero;
		}

		/// <summary>
		/// Uses the current culture for printing; call Format to choose another culture.
		/// </summary>
		public override string ToString ()
		{
			return Format(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Tabulator = '\t'
		/// </summary>
		private const string tabchar = "\t";
		/// <summary>
		/// indented multi-line representation of the expression tree
		/// </summary>
		/// <returns></returns>
		public string ToIndentString()
		{
			return ToIndentString(string.Empty);
		}

		private string ToIndentString(string prefix)
		{
			StringBuilder result = new StringBuilder();
			result.Append(prefix);
			if (Token!=null) result.Append(" "+Token); 
			if (Function!=null) result.Append(" "+Function.Name);
			result.Append(" "+Level);
			// Children are indented by two more spaces per level; a leaf adds no line.
			string subbuff = ListToString(Parts, prefix+"  ");
			if (subbuff.Length>0)
			{
				result.Append(Environment.NewLine);
				result.Append(subbuff);
			}
			return result.ToString();
		}

		private string ListToString(ArrayList list, string prefix)
		{
			StringBuilder result = new StringBuilder();
			if (list!=null)
			{
				for (int loop=0; loop<list.Count; loop++)
				{
					if (loop>0) {
						result.Append(Environment.NewLine);
					}
					Expression expr = (Expression)list[loop];
					if ((object)expr!=null) result.Append(expr.ToIndentString(prefix));
				}
			}
			return result.ToString();
		}


		// basic Expression functions

		/// <summary>
		/// get or set Lhs of Expression
		/// </summary>
		public Expression Lhs
		{
			get
			{
				// The left operand is always Parts[0] and the right operand Parts[1].
				if (Parts!=null && Parts.Count>0)
				{
					return (Expression)Parts[0];
				}
				return null;
			}
			set
			{
				if (Parts==null) Parts = new ArrayList();
				if (Parts.Count==0)
				{
					Parts.Add(value);
				}
				else
				{
					Parts[0] = value;
				}
			}
		}


		/// <summary>
		/// get or set Rhs of Expression
		/// </summary>
		public Expression Rhs
		{
			get
			{
				if (Parts!=null && Parts.Count>=2)
				{
					return (Expression)Parts[1];
				}
				return null;
			}
			set
			{
				// Rhs can only be set after Lhs, so Parts[0] is always the left operand.
				if (Parts==null || Parts.Count<1) throw new Exception("No lhs in rhs to set for "+Token);
				if (Parts.Count==1)
				{
					Parts.Add(value);
				}
				else
				{
					Parts[1] = value;
				}
			}
		}


		/// <summary>
		/// containts Rhs
		/// </summary>
		public bool HasRhs
		{
			get
			{
				return (object)Rhs!=null;
			}
		}


		/// <summary>
		/// containts Lhs
		/// </summary>
		public bool HasLhs
		{
			get
			{
				return (object)Lhs!=null;
			}
		}

		/// <summary>
		/// is the expression a leaf (it has no subnodes)
		/// </summary>
		public bool IsLeaf
		{
			get
			{
				return (Parts==null || Parts.Count==0);
			}
		}

		/// <summary>
		/// is the expression a variable
		/// </summary>
		public bool IsVar
		{
			get { return Function is Variable; }
		}

		
		/// <summary>
		/// subnode indexer
		/// </summary>
		public Expression this [int idx]
		{
			get
			{
				if (Parts!=null && idx<Parts.Count)
				{
					return (Expression)Parts[idx];
				}
				return None;
			}
		}


		/// <summary>
		/// count subnodes
		/// </summary>
		public int Count
		{
			get
			{
				// Throws on a leaf, because Parts is null there.
				return Parts.Count;
			}
		}


		/// <summary>
		/// enumeration of Expressions
		/// </summary>
		/// <returns></returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return Parts.GetEnumerator();
		}


		/// <summary>
		/// comprehensive string representation of Expression
		/// </summary>
		/// <returns></returns>
		public string Dump()
		{
			if (Function==null) 
			{
				return Token.ToString();
			}
			StringBuilder result = new StringBuilder();
			// User functions are dumped under their own token, not under the shared "func" name.
			if (Function==Function.UserFunction)
			{
				result.Append(Token);
			}
			else
			{
				result.Append(Function.DumpName);
			}
			if (Parts!=null)
			{
				result.Append("(");
				for (int loop=0; loop<Parts.Count; loop++)
				{
					if (loop>0) result.Append(";");
					result.Append(((Expression)Parts[loop]).Dump());
				}
				result.Append(")");
			}
			else if (Token!=null)
			{
				result.Append("(");
				result.Append(Token);
				result.Append(")");
			}
			string res = result.ToString();
			return res;
		}

		private const string space = " ";
		private const string paramsep = "; ";
		private const string openbrace = "( ";
		private const string closebrace = " )";

		private void BracedSubExpr(CultureInfo culture, StringBuilder result, Expression expr, int parentlevel, bool right = false)
		{
			// Braces are added when the child binds more loosely than the parent, so for
			// a*(b+c) the sum gets braces and for a+b*c the product does not; a right operand of
			// the same level gets them too, as a-(b-c) is not a-b-c.
			bool braced = expr.Level<parentlevel || (right && expr.Level==parentlevel && (object)expr.Rhs!=null);
			if (braced) result.Append(openbrace);
			result.Append(expr.Format(culture));
			if (braced) result.Append(closebrace);
		}

		public string Format(CultureInfo culture)
		{
			if (Function==null) 
			{
				return Token.ToString();
			}
			StringBuilder result = new StringBuilder();
			// Parenthesis is prefix, so this check has to come before the prefix branch, which
			// would lose the closing brace.
			if (Function is Parenthesis)
			{
				result.Append(Token);
				result.Append(space);
				result.Append(Lhs.Format(culture));
				result.Append(space);
				result.Append(Parser.MatchingBrace(Token));
			}
			else if ((Function.Notation&Notations.Infix)!=0)
			{
				BracedSubExpr(culture, result, Lhs, Level);
				result.Append(space);
				result.Append(Token);
				result.Append(space);
				BracedSubExpr(culture, result, Rhs, Level, true);
			}
			else if ((Function.Notation&Notations.Prefix)!=0)
			{
				result.Append(Token);
				BracedSubExpr(culture, result, Lhs, Level);
			}
			else
			{
				result.Append(Token);
				if (Parts!=null && Parts.Count>0)
				{
					result.Append(openbrace);
					for (int loop=0; loop<Parts.Count; loop++)
					{
						if (loop>0) result.Append(paramsep);
						result.Append(((Expression)Parts[loop]).Format(culture));
					}
					result.Append(closebrace);
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// These constructors do not set Level, so it stays 0 and Format braces such a child inside
		/// any parent with a higher level.
		/// </summary>
		public Expression (Function function, Expression lhs)
		{
			Function = function;
			Lhs = lhs;
		}
		
		public Expression (Function function, Expression lhs, Expression rhs)
		{
			Function = function;
			Lhs = lhs;
			Rhs = rhs;
		}
		
		public Expression (Function function, params Expression[] parts)
		{
			Function = function;
			Parts = new ArrayList();
			foreach (Expression part in parts)
			{
				Parts.Add(part);
			}
		}
		public Expression (bool b)
		{
			Function = Function.Constant;
			// Set through _VarVal directly, which skips the AcceptsVarVal check on the setter.
			_VarVal = b;
		}

		public Expression (int i)
		{
			Function = Function.DecimalConstant;
			_VarVal = new decimal(i);
		}

		public Expression (string s)
		{
			Function = Function.StringConstant;
			_VarVal = s;
		}

		public Expression (DateTime d)
		{
			Function = Function.Constant;
			_VarVal = d;
		}

		public Expression (decimal d)
		{
			Function = Function.DecimalConstant;
			VarVal = d;
		}

		/// <summary>
		/// casts int to constant expression
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public static implicit operator Expression ( int i )
		{ 
			return new Expression(i);
		}


		/// <summary>
		/// casts bool to constant expression
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		public static implicit operator Expression ( bool b )
		{ 
			return new Expression(b);
		}


		/// <summary>
		/// casts string to constant expression
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static implicit operator Expression ( string s )
		{ 
			return new Expression(s);
		}


		/// <summary>
		/// casts DateTime to constant expression
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static implicit operator Expression ( DateTime dt )
		{ 
			return new Expression(dt);
		}


		/// <summary>
		/// casts decimal to constant expression
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		public static implicit operator Expression ( decimal d )
		{ 
			return new Expression(d);
		}

		/// <summary>
		/// returns the listobject containing single elements
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public static Expression ExprList(ArrayList list)
		{
			Expression expr = new Expression(_ExprList);
			// The given list is used as the Parts collection itself, not copied.
			expr.Parts = list;
			return expr;
		}

		public static Expression Like( Expression x, Expression y )
		{
			return new Expression(_Like, x, y);
		}

		/// <summary>
		/// wildcard comparable to SQL-Operator "LIKE"
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator %( Expression x, Expression y )
		{
			return Like(x,y);
		}

		/// <summary>
		/// relational "equal" comparison of VarVal operand
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator ==( Expression x, Expression y)
		{
			return new Expression(_Equal, x, y);
		}


		/// <summary>
		/// relational "not equal" comparison of VarVal operand
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator !=( Expression x, Expression y)
		{
			return new Expression(_NotEqual, x, y);
		}


		/// <summary>
		/// relational "greater" operator comparison of VarVal operands. First compared as decimal, then as string
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator >( Expression x, Expression y )
		{
			return new Expression(_Greater, x, y);
		}


		/// <summary>
		/// relational "less" operator comparison of VarVal operands. First compared as decimal, then as string
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator <( Expression x, Expression y )
		{
			return new Expression(_Less, x, y);
		}


		/// <summary>
		/// relational "greater or equal" operator comparison of VarVal operands. First compared as decimal, then as string
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator >=( Expression x, Expression y )
		{
			return new Expression(_GreaterEqual, x, y);
		}


		/// <summary>
		/// relational "less or equal" operator comparison of VarVal operands. First compared as decimal, then as string
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator <=( Expression x, Expression y )
		{
			return new Expression(_LessEqual, x, y);
		}



		/// <summary>
		/// always false - no special meaning
		/// </summary>
		/// <param name="Expression"></param>
		/// <returns></returns>
		public static bool operator true(Expression Expression)
		{
			return false;
		}

		
		/// <summary>
		/// always false - no special meaning
		/// </summary>
		/// <param name="Expression"></param>
		/// <returns></returns>
		public static bool operator false(Expression Expression)
		{
			return false;
		}


		/// <summary>
		/// Logical not operation
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public static Expression operator !( Expression x )
		{
			if ((object)x==null) return null;
			return new Expression(_Not, x);
		}	


		/// <summary>
		/// Bitwise not operation
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public static Expression operator ~( Expression x )
		{
			if ((object)x==null) return null;
			return new Expression(_BitNot, x);
		}	


		/// <summary>
		/// Logical and operation. If the first operand is null the other operand is the result of the operation
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator &( Expression x, Expression  y)
		{
			// A null left side returns the right side, so conditions can be built up starting from
			// null, e.g. Expression c = null; c &= a; gives just a.
			if ((object)x==null) return y;
			return new Expression(_And, x, y);
		}	


		/// <summary>
		/// Logical or operation. If the first operand is null the other operand is the result of the operation
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator |( Expression x, Expression  y)
		{
			if ((object)x==null) return y;
			return new Expression(_Or, x, y);
		}	


		/// <summary>
		/// arithmetic division of decimal operands.
		/// </summary>
		/// <remarks>
		/// <para>if the first operand is null the other operand is the result of the operation</para>
		/// </remarks>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator /( Expression x, Expression  y)
		{
			if ((object)x==null) return y;
			return new Expression(_Divide, x, y);
		}	


		/// <summary>
		/// arithmetic multiplication of decimal operands.
		/// </summary>
		/// <remarks>
		/// <para>if the first operand is null the other operand is the result of the operation</para>
		/// </remarks>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator *( Expression x, Expression  y)
		{
			if ((object)x==null) return y;
			return new Expression(_Multiply, x, y);
		}	


		/// <summary>
		/// arithmetic addition of decimal operands or string concatenation of string operands
		/// </summary>
		/// <remarks>
		/// <para>if the first operand is null the other operand is the result of the operation</para>
		/// </remarks>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator +( Expression x, Expression  y)
		{
			if ((object)x==null) return y;
			return new Expression(_Plus, x, y);
		}	


		/// <summary>
		/// arithmetic subtraction of decimal operands.
		/// </summary>
		/// <remarks>
		/// <para>if the first operand is null the other operand is the result of the operation</para>
		/// </remarks>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Expression operator -( Expression x, Expression  y)
		{
			if ((object)x==null) return y;
			return new Expression(_Minus, x, y);
		}	


		/// <summary>
		/// reference equality - equals operator returns Expression
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			return base.Equals (obj);
		}


		/// <summary>
		/// GetHashCode - not overridden
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}

	/// <summary>
	/// Sorts objects by the value the compare expression gives once the root variable is bound to
	/// each object.
	/// </summary>
	public class ExpressionValueComparer : IComparer
	{
		Expression _RootExpr;
		Expression _CompareExpr;
		ArrayList _Parts = new ArrayList();
		
		public ExpressionValueComparer(Expression rootexpr, Expression compareexpr)
		{
			_RootExpr = rootexpr;
			_CompareExpr = compareexpr;

			// An ExprList compare expression gives one sort key per entry.
			if (compareexpr.Function is ExprList)
			{
				_Parts.AddRange(compareexpr.Parts);
			}
			else
			{
				_Parts.Add(compareexpr);
			}
		}
		private object QueryVal(object obj, Expression part)
		{
			// Rebinds the shared root for every lookup, so one comparer must not run on two
			// threads at the same time.
			_RootExpr.VarVal = obj;
			return part.Val;
		}
		public int Compare(object x, object y)
		{
			_RootExpr.VarVal=x;
			foreach (Expression part in _Parts)
			{
				object leftval = QueryVal(x, part);
				object rightval = QueryVal(y, part);

				// The first part with a different value decides the order; later parts only break
				// ties.
				int logicComp = LogicFunction.Compare(leftval, rightval);
				if (logicComp!=0) return logicComp;
			}
			return 0;
		}
	}
}
