/*
 * Defines the evaluators that give expression-tree nodes their values. An Expression holds one
 * Function, and its Val calls that Function's Eval with the node itself; Eval in turn reads the
 * Val of the node's Lhs, Rhs or Parts, so evaluation recurses down the tree. ToDecimal and ToInt
 * fall back to zero with a trace line instead of throwing, so a non-numeric operand usually yields
 * 0 rather than an error. LogicFunction.Compare supplies the ordering shared by the relational
 * operators and the value comparer. SmallSet builds a FunctionList in which each operator's Level
 * sets its binding strength, lower levels binding more loosely, and Find looks functions up by
 * case-insensitive name and notation.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace ALBELOR.Math
{
	public class Function
	{
		/// <summary>
		/// constant <see cref="Constant"/> 
		/// </summary>
		public static Function Constant = new Constant();
		/// <summary>
		/// constant <see cref="StringConstant"/> 
		/// </summary>
		public static Function StringConstant = new StringConstant();
		/// <summary>
		/// constant <see cref="DecimalConstant"/> 
		/// </summary>
		public static Function DecimalConstant = new DecimalConstant();
		/// <summary>
		/// constant <see cref="Variable"/> 
		/// </summary>
		public static Function Variable = new Variable();
		/// <summary>
		/// constant <see cref="UserFunction"/> 
		/// </summary>
		public static Function UserFunction = new UserFunction();

		/// <summary>
		/// convert to decimal
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static decimal ToDecimal(object obj)
		{
			// Only decimal, int, float and double are converted; null, strings, bool and anything
			// else give Decimal.Zero. A float or double outside decimal's range, or NaN, makes the
			// decimal constructor throw OverflowException.
			if (obj is decimal) return (decimal)obj;
			if (obj is int) return new decimal((int)obj);
			if (obj is float) return new decimal((float)obj);
			if (obj is double) return new decimal((double)obj);

			Trace.WriteLine("albelor.math.function.todecimal: cannot change "+ALBELOR.Sys.Tools.ObjString(obj)+" to decimal");
			return Decimal.Zero;
		}
		/// <summary>
		/// convert to int
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static int ToInt(object obj)
		{
			// decimal.ToInt32 and the float and double casts truncate toward zero, so 2.7 gives 2
			// and -2.7 gives -2. decimal.ToInt32 throws OverflowException outside the int range,
			// and non-numeric input gives 0.
			if (obj is int) return (int)obj;
			if (obj is decimal) return decimal.ToInt32((decimal)obj);
			if (obj is float) return (int)(float)obj;
			if (obj is double) return (int)(double)obj;

			Trace.WriteLine("albelor.math.function.toint: cannot change "+ALBELOR.Sys.Tools.ObjString(obj)+" to decimal");
			return 0;
		}

		public string Name;
		private string _DumpName;
		public string DumpName
		{ 
			get
			{
				// Falls back to Name when no dump name was set, so Dump prints the operator symbol
				// for such functions.
				if (_DumpName==null) return Name;
				return _DumpName;
			}
			set
			{
				_DumpName = value;
			}
		}

		/// <summary>
		/// Expression.VarVal's setter checks this, so a value can be assigned only to nodes whose
		/// function returns true here: Constant, its subclasses, and Variable.
		/// </summary>
		public virtual bool AcceptsVarVal { get { return false; } }

		/// <summary>
		/// Flags are tested with a bitwise AND by Format and Find, so a function may carry several,
		/// as And does with Infix | Function.
		/// </summary>
		public Notations Notation = Notations.Function;

		/// <summary>
		/// Expression nodes built with a token copy this Level; MaxValue binds tightest, so Format
		/// never braces such a child.
		/// </summary>
		public int Level = System.Int32.MaxValue;
		
		public Function()
		{ }

		public Function(string name)
		{
			Name = name;
		}

		public Function(string name, Notations notation): this(name)
		{
			Notation = notation;
		}

		/// <summary>
		/// override in concrete class to evaluate the expression
		/// </summary>
		/// <param name="expr"></param>
		/// <returns></returns>
		public virtual object Eval(Expression expr)
		{
			return null;
		}

		/// <summary>
		/// level++ after an Add moves the next group up one level, while plain level keeps the
		/// group together. Traced: Or 1, And 2, Not 3, the six comparisons 4, Plus and Minus 5,
		/// Multiply, Divide and Sign 6, Power 7, and the rest Int32.MaxValue.
		/// </summary>
		public static FunctionList SmallSet
		{
			get 
			{
				// Built on first access and cached, so every later caller gets the same function
				// instances and levels.
				if (_SmallSet==null)
				{
					FunctionList set = new FunctionList();
					int level = 1;
					set.Add(new Or(), level++);
					set.Add(new And (), level++);
					set.Add(new Not (), level++);
					set.Add(new Equal (), level);
					set.Add(new Less (), level);
					set.Add(new Greater (), level);
					set.Add(new NotEqual (), level);
					set.Add(new LessEqual(), level);
					set.Add(new GreaterEqual(), level++);
					set.Add(new Plus (), level);
					set.Add(new Minus (), level++);
					set.Add(new Multiply (), level);
					set.Add(new Divide (), level);
					set.Add(new Sign (), level++);
					set.Add(new Power (), level++);
					level = Int32.MaxValue;
					set.Add(new Percent (), level);
					set.Add(new Parenthesis (), level);
					set.Add(new SquareBracket (), level);
					set.Add(new CurlyBracket (), level);
					set.Add(new Min (), level);
					set.Add(new Max (), level);
					set.Add(new MinMax (), level);
					set.Add(new IfTrue (), level);
					set.Add(new Sum (), level);
					set.Add(new Average(), level);
					set.Add(new SqareRoot(), level);
					set.Add(new TrueConst(), level);
					set.Add(new FalseConst(), level);
					_SmallSet = set;
				}
				return _SmallSet;
			}
		}
		private static FunctionList _SmallSet = null;
	}


	public class Constant : Function
	{
		public Constant()
		{
			Name = "Constant";
			DumpName = "const";
		}

		public override object Eval (Expression expr)
		{
			// Returns the stored value unconverted, as set by an Expression constructor or the
			// VarVal setter.
			return expr.VarVal;
		}

		public override bool AcceptsVarVal { get { return true; } }
	}


	public class StringConstant : Constant
	{
		public StringConstant()
		{
			Name = "String";
			DumpName = "string";
		}
	}


	public class DecimalConstant : Constant
	{
		public DecimalConstant()
		{
			Name = "Decimal";
			DumpName = "Decimal";
		}

		public override object Eval (Expression expr)
		{
			// Converts on every evaluation, so a stored int comes back as a decimal and a stored
			// string as 0.
			return Function.ToDecimal(expr.VarVal);
		}
	}


	public class UserFunction : Function
	{
		public UserFunction()
		{
			Name = "Function";
			DumpName = "func";
		}

		public override object Eval (Expression expr)
		{
			// Val of a node with this function always throws, naming the token; Dump prints the
			// token instead of the dump name only when a node uses the shared
			// Function.UserFunction instance.
			throw new Exception("no evaluation given for function "+expr.Token);
		}

		public override bool AcceptsVarVal { get { return false; } }
	}


	public class Variable : Function
	{
		public Variable()
		{
			Name = "Variable";
			DumpName = "var";
		}

		public override object Eval (Expression expr)
		{
			// Returns whatever the Variables setter or VarVal last stored; null until a value is
			// set.
			return expr.VarVal;
		}

		public override bool AcceptsVarVal { get { return true; } }
	}


	public class Property : Function
	{
		public Property()
		{
			Name = "Field";
			DumpName = "feld";
		}

		public override object Eval (Expression expr)
		{
			object lhs;
			// The node's own Token names the member looked up on the value of its Lhs; a null Lhs
			// value gives null without a lookup.
			if (expr.HasLhs)
			{
				lhs = expr.Lhs.Val;
			}
			else
			{
				throw new Exception("lhs missing for property evaluation on expr");
			}
			if (lhs==null) return null;
			return ALBELOR.Sys.Latebound.GetValue(lhs, expr.Token.ToString());
		}
	}


	public class Point : Function
	{
		public Point()
		{
			Name = ".";
			DumpName = "punkt";
			Notation = Notations.Infix;
		}

		public override object Eval(Expression expr)
		{
			object lhs = expr.Lhs.Val;
			// Unlike Property, the member name comes from evaluating Rhs, so it may be computed.
			string propname = expr.Rhs.ValString;
			return ALBELOR.Sys.Latebound.GetValue(lhs, propname);
		}
	}


	public class ExprList : Function
	{
		public ExprList()
		{
			Name = "List";
			DumpName = "liste";
		}

		public override object Eval (Expression expr)
		{
			// A list node only groups parts, for example the sort keys ExpressionValueComparer
			// walks one by one; asking for its Val throws.
			throw new Exception("lists cannot be evaluated");
		}

	}


	public class Percent : Function
	{
		public Percent()
		{
			Name = "%";
			DumpName = "prozent";
			Notation = Notations.Suffix;
		}

		public override object Eval (Expression expr)
		{
			// Suffix percent divides by 100, so 50% evaluates to 0.5.
			return expr.Lhs.ValDec / 100;
		}
	}


	public class Parenthesis : Function
	{
		public Parenthesis()
		{
			Name = "(";
			DumpName = "klammer";
			// Format tests for Parenthesis before the notation flags, printing the opening token,
			// the inner expression and the matching brace; SquareBracket and CurlyBracket inherit
			// this.
			Notation = Notations.Prefix;
		}

		public override object Eval (Expression expr)
		{
			return expr.Lhs.Val;
		}
	}


	public class SquareBracket : Parenthesis
	{
		public SquareBracket()
		{
			Name = "[";
			DumpName = "eckigeklammer";
		}

		public override object Eval (Expression expr)
		{
			return expr.Lhs.Val;
		}
	}


	public class CurlyBracket : Parenthesis
	{
		public CurlyBracket()
		{
			Name = "{";
			DumpName = "geschweifteklammer";
		}

		public override object Eval (Expression expr)
		{
			return expr.Lhs.Val;
		}
	}


	public class Sign : Function
	{
		public Sign()
		{
			Name = "-";
			DumpName = "sign";
			// Shares the name "-" with Minus; Find tells them apart by notation, Prefix here and
			// Infix there.
			Notation = Notations.Prefix;
		}

		public override object Eval (Expression expr)
		{
			return - expr.Lhs.ValDec;
		}
	}


	public class BinaryOperator: Function
	{
		public BinaryOperator()
		{
			Notation = Notations.Infix;
		}
	}

	public class Plus : BinaryOperator
	{
		public Plus()
		{
			Name = "+";
			DumpName = "plus";
		}

		public override object Eval (Expression expr)
		{
			object lhs = expr.Lhs.Val;
			// The type of the left value decides: a string concatenates Rhs as text, so "a" + 1
			// gives "a1", and a decimal adds Rhs as a number. Any other left value, such as an int
			// or null, throws.
			if (lhs is string) return (string)lhs + expr.Rhs.ValString;
			if (lhs is decimal) return (decimal)lhs + expr.Rhs.ValDec;
			throw new Exception("cannot eval + for lhs "+ALBELOR.Sys.Tools.ObjString(lhs));
		}
	}


	public class Minus : BinaryOperator
	{
		public Minus()
		{
			Name = "-";
			DumpName = "minus";
		}

		public override object Eval (Expression expr)
		{
			return expr.Lhs.ValDec - expr.Rhs.ValDec;
		}
	}


	public class Multiply : BinaryOperator
	{
		public Multiply()
		{
			Name = "*";
			DumpName = "multiply";
		}

		public override object Eval (Expression expr)
		{
			return expr.Lhs.ValDec  *  expr.Rhs.ValDec;
		}
	}


	public class Divide : BinaryOperator
	{
		public Divide()
		{
			Name = "/";
			DumpName = "divide";
		}

		public override object Eval (Expression expr)
		{
			decimal y = expr.Rhs.ValDec;
			// Rhs is evaluated first; a zero divisor returns 0 without evaluating Lhs.
			if (y==Decimal.Zero) return Decimal.Zero;
			return expr.Lhs.ValDec / y;
		}

	}
	public class Power : BinaryOperator
	{
		public Power()
		{
			Name = "^";
			DumpName = "potenz";
		}

		public override object Eval (Expression expr)
		{
			// Computed in double; casting the result to decimal throws OverflowException when it
			// is out of range or NaN, as with a negative base and a fractional exponent.
			return (decimal)System.Math.Pow((double)expr.Lhs.ValDec, (double)expr.Rhs.ValDec);
		}

	}
	public class Xor : BinaryOperator
	{
		public Xor()
		{
			Name = "Xor";
			Notation = Notations.Infix | Notations.Function;
		}

		public override object Eval (Expression expr)
		{
			// Both operands are truncated to int before the bitwise exclusive or, so 5.9 Xor 3 is
			// 5 ^ 3 = 6.
			return ((int)expr.Lhs.ValDec ^ (int)expr.Rhs.ValDec);
		}
	}
	public class BitNot : BinaryOperator
	{
		public BitNot()
		{
			Name = "BitNot";
			// Though derived from BinaryOperator, this resets the notation to Prefix and reads
			// only Lhs; ~5 gives -6.
			Notation = Notations.Prefix;
		}

		public override object Eval (Expression expr)
		{
			return ~(int)expr.Lhs.ValDec;
		}
	}


	public class LogicFunction : Function
	{
		public static int Compare(Expression expr)
		{
			object lhs = expr.Lhs.Val;
			object rhs = expr.Rhs.Val;
			return Compare(lhs, rhs);
		}

		public static int Compare(object x, object y)
		{
			// Two strings compare case-insensitively, so "abc" and "ABC" are equal. Pairs of bool
			// or DateTime compare natively, and every other pair goes through ToDecimal, so "x"
			// against 0 compares equal because both become 0.
			if (x is string && y is string)
			{
				return String.Compare((string)x, (string)y, true);
			}
			if (x is bool && y is bool)
			{
				return ((bool)x).CompareTo((bool) y);
			}
			if (x is DateTime && y is DateTime)
			{
				return ((DateTime)x).CompareTo((DateTime)y);
			}


			decimal dl = Function.ToDecimal(x);
			decimal dr = Function.ToDecimal(y);
			return dl.CompareTo(dr);
		}

	}


	public class TrueConst : Function
	{
		public TrueConst()
		{
			Name = "Wahr";
		}

		public override object Eval(Expression expr)
		{
			return true;
		}

	}

	public class FalseConst : Function
	{
		public FalseConst()
		{
			Name = "Falsch";
		}

		public override object Eval(Expression expr)
		{
			return false;
		}

	}
	public class IfTrue : LogicFunction
	{
		public IfTrue()
		{
			Name = "Wenn";
		}

		public override object Eval (Expression expr)
		{
			// Only the chosen branch is evaluated. A missing part comes from the indexer as
			// Expression.None, whose Val is null, so a missing condition counts as false.
			if (expr[0].ValBool) return expr [1].Val;
			return expr [2].Val;
		}

	}
	public class And : LogicFunction
	{
		public And()
		{
			Name = "Und";
			Notation = Notations.Infix | Notations.Function;
		}

		public override object Eval (Expression expr)
		{
			bool res = true;
			foreach (Expression part in expr)
			{
				// &= evaluates every part even after one is false.
				res &= part.ValBool;
			}
			return res;
		}
	}
	public class Or : LogicFunction
	{
		public Or()
		{
			Name = "Oder";
			Notation = Notations.Infix | Notations.Function;
		}

		public override object Eval (Expression expr)
		{
			bool res = false;
			foreach (Expression part in expr)
			{
				// || stops calling ValBool once the result is true, so later parts are not
				// evaluated.
				res = res || part.ValBool;
			}
			return res;
		}
	}
	public class Not : LogicFunction
	{
		public Not()
		{
			Name = "Nicht";
			Notation = Notations.Prefix;
		}

		public override object Eval (Expression expr)
		{
			return ! expr.Lhs.ValBool;
		}
	}
	public class Greater : LogicFunction
	{
		public Greater()
		{
			Name = ">";
			DumpName = "groesser";
			Notation = Notations.Infix;
		}

		public override object Eval (Expression expr)
		{
			// Greater, GreaterEqual, Less and LessEqual all test the sign of LogicFunction.Compare
			// on Lhs and Rhs.
			return Compare(expr)>0;
		}
	}
	public class GreaterEqual : LogicFunction
	{
		public GreaterEqual()
		{
			Name = ">=";
			DumpName = "groessergleich";
			Notation = Notations.Infix;
		}

		public override object Eval (Expression expr)
		{
			return Compare(expr)>=0;
		}
	}
	public class Less : LogicFunction
	{
		public Less()
		{
			Name = "<";
			DumpName = "kleiner";
			Notation = Notations.Infix;
		}

		public override object Eval (Expression expr)
		{
			return Compare(expr)<0;
		}
	}
	public class LessEqual : LogicFunction
	{
		public LessEqual()
		{
			Name = "<=";
			DumpName = "kleinergleich";
			Notation = Notations.Infix;
		}

		public override object Eval (Expression expr)
		{
			return Compare(expr)<=0;
		}
	}
	public class Equal : LogicFunction
	{
		public Equal()
		{
			Name = "=";
			DumpName = "gleich";
			Notation = Notations.Infix;
		}

		public static bool EvalEqual(Expression expr)
		{
			object first = expr.Lhs.Val;
			object second = expr.Rhs.Val;

			// Null equals only null. Equal objects match first. Unequal reference types fail, so
			// strings compare case-sensitively here, unlike in Compare. Differing value types fall
			// back to Compare, so int 1 equals decimal 1.
			if (first==null || second==null)
				return first==second;
			
			if (first.Equals(second)) return true;
			if (!first.GetType().IsValueType) return false;
			return (Compare(first, second) == 0);
		}

		public override object Eval(Expression expr)
		{
			return EvalEqual(expr);
		}
	}
	public class EqualEnum : LogicFunction
	{
		public EqualEnum()
		{
			Name = "=";
			DumpName = "gleich";
			Notation = Notations.Infix;
		}

		public static bool EvalEqual(Expression expr)
		{
			object first = expr.Lhs.Val;
			object right = expr.Rhs.Val;
 
			// True only when the left value implements IObjectWithId with an int Id and the right
			// value is a decimal; the cast truncates, so 2.9 matches Id 2. Every other combination
			// gives false.
			IObjectWithId cdf = first as IObjectWithId;
			if (cdf!=null)
			{
				object fid = cdf.Id;
				if (fid is int && right is decimal) // in most cases it is an int enum
				{
					return ((int)fid == (int)(decimal)right);
				}
			}
			return false;
		}

		public override object Eval(Expression expr)
		{
			return EvalEqual(expr);
		}
	}
	public class NotEqual : LogicFunction
	{
		public NotEqual()
		{
			Name = "<>";
			DumpName = "ungleich";
			Notation = Notations.Infix;
		}

		public override object Eval (Expression expr)
		{
			return ! Equal.EvalEqual(expr);
		}
	}
	public class NotEqualEnum : LogicFunction
	{
		public NotEqualEnum()
		{
			Name = "<>";
			DumpName = "ungleich";
			Notation = Notations.Infix;
		}

		public override object Eval (Expression expr)
		{
			// The negation makes every combination that EqualEnum rejects, including mismatched
			// types, count as not equal.
			return ! EqualEnum.EvalEqual(expr);
		}
	}
	public class MinMax : Function
	{
		public MinMax()
		{
			Name = "MinMax";
		}

		public override object Eval (Expression expr)
		{
			// Clamps Parts[1] between Parts[0] and Parts[2], so MinMax(1; 5; 3) gives 3; any other
			// part count returns the int 0, not a decimal.
			if (expr.Parts==null || expr.Parts.Count!=3) 
			{
				return 0;
			}

			decimal min = ((Expression)expr.Parts[0]).ValDec;
			decimal x = ((Expression)expr.Parts[1]).ValDec;
			decimal max = ((Expression)expr.Parts[2]).ValDec;

			if (x<min) return min;
			if (x>max) return max;
			return x;
		}
	}


	public class Min : Function
	{
		public Min()
		{
			Name = "Min";
		}

		public override object Eval (Expression expr)
		{
			// Starts at decimal.MaxValue, which is therefore the result when there are no parts;
			// Max mirrors this with MinValue.
			decimal min = decimal.MaxValue;
			foreach (Expression part in expr)
			{
				decimal x = part.ValDec;
				if (x<min) min = x;
			}
			return min;
		}
	}


	public class Max : Function
	{
		public Max()
		{
			Name = "Max";
		}

		public override object Eval (Expression expr)
		{
			decimal max = decimal.MinValue;
			foreach (Expression part in expr)
			{
				decimal x = part.ValDec;
				if (x>max) max = x;
			}
			return max;
		}
	}


	public class Sum : Function
	{
		public Sum()
		{
			Name = "Summe";
		}

		public override object Eval (Expression expr)
		{
			decimal sum = 0;
			foreach (Expression part in expr)
			{
				sum += part.ValDec;
			}
			return sum;
		}
	}

	public class Average : Sum
	{
		public Average()
		{
			Name = "Mittelwert";
		}

		public override object Eval(Expression expr)
		{
			// Divides the Sum result by Parts.Count: Mittelwert(2; 4; 9) is 15 / 3 = 5, and an
			// empty part list throws DivideByZeroException.
			return ((decimal)base.Eval(expr))/expr.Count;
		}
	}

	public class SqareRoot : Function
	{
		public SqareRoot()
		{
			Name = "Wurzel";
		}

		public override object Eval(Expression expr)
		{
			// A negative argument gives NaN from Math.Sqrt, which the decimal cast rejects with
			// OverflowException.
			return (decimal)System.Math.Sqrt((double)expr.Lhs.ValDec);
		}
	}

	public class Like : Function
	{
		public Like()
		{
			Name = "Wie";
		}

		public override object Eval (Expression expr)
		{
			// Matching is case-insensitive, with % treated like *. Only one leading and one
			// trailing wildcard are removed, and any wildcard left inside throws. For "Mai%"
			// against "Maier" the pattern becomes "mai", only the start must match, and the result
			// is true.
			string var = expr.Lhs.ValString;
			string val = expr.Rhs.ValString;
			if (var==null || val==null) return false;
			val = val.ToLower();
			val = val.Replace("%", "*");
			bool mustStartWith = true;
			if (val.StartsWith("*"))
			{
				val = val.Substring(1);
				mustStartWith = false;
			}
			bool mustEndWith = true;
			if (val.EndsWith("*"))
			{
				val = val.Substring(0, val.Length-1);
				mustEndWith = false;
			}
			if (val.IndexOf("*")>=0 || val.IndexOf("?")>=0)
			{
				throw new Exception("this like expression is not yet supported, only * in front and/or at end: "+var+" : "+val);
			}
			var = var.ToLower();
			if (mustStartWith && ! var.StartsWith(val)) return false;
			if (mustEndWith && ! var.EndsWith(val)) return false;
			// With no wildcard at either end, matching start, matching end and equal length mean
			// the texts are equal; "%ai%" reaches the final IndexOf as a contains test.
			if (mustStartWith && mustEndWith && var.Length != val.Length) return false;
			return (var.IndexOf(val)>=0);
		}
	}


	public class FunctionList
	{
		public void Add(Function function, int level)
		{
			// Sets Level on the instance itself, overwriting any earlier value; nodes built from
			// it later copy the new level.
			function.Level = level;
			_List.Add(function);
		}

		private ArrayList _List = new ArrayList();

		/// <summary>
		/// find a function by name and notation 
		/// </summary>
		/// <param name="objname">This object must be a string, since functions are compared by their name</param>
		/// <param name="notation"></param>
		/// <returns></returns>
		public Function Find(object objname, Notations notation)
		{
			// A non-string name gives null. The first function in insertion order whose name
			// matches case-insensitively and whose notation shares a flag with the request wins,
			// so "-" with Prefix finds Sign and with Infix finds Minus.
			var name = objname as string;
			if (name==null) return null;
			foreach (Function func in _List)
			{
				if (String.Compare(name, func.Name, true)==0 && (func.Notation & notation) !=0)
				{
					return func;
				}
			}
			return null;
		}
	}
}
