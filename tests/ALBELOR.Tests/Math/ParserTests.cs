using System.Collections;
using System.Globalization;
using ALBELOR.Math;
using NUnit.Framework;

namespace ALBELOR.Tests.Math
{
    public class ParserTests
    {
        /// <summary>
        /// Operators by precedence, nested functions with argument lists, and the culture's
        /// decimal and list separators.
        /// </summary>
        [Test]
        public void ExpressionsEvaluateWithOperatorsAndFunctions()
        {
            var inv = CultureInfo.InvariantCulture;
            Assert.AreEqual(11.5m, Parser.ParseExpr("2*(3+4)-10/4", inv).Val);
            Assert.AreEqual(-4m, Parser.ParseExpr("-2^2", inv).Val);
            Assert.AreEqual(14m, Parser.ParseExpr("Summe(Min(4,2),Max(1,5))*2", inv).Val);
            Assert.AreEqual(0.3m, Parser.ParseExpr("Wenn(Wurzel(16)>3, 15%*2, 0)", inv).Val);
            Assert.AreEqual(true, Parser.ParseExpr("MinMax(0,15,10)=10 Und Nicht 1>2", inv).Val);
            Assert.AreEqual(2m, Parser.ParseExpr("Mittelwert(1,5;2,5)", new CultureInfo("de-DE")).Val);

            var withVars = Parser.ParseExpr("a*2+b", inv);
            withVars.Variables = new Hashtable { { "a", 3m }, { "b", 1m } };
            Assert.AreEqual(7m, withVars.Val);

            Assert.Throws<Exception>(() => Parser.ParseExpr("(1+2", inv));
        }

        /// <summary>
        /// Numbers with an exponent, empty or brace-holding quoted text as an operand, and Xor on
        /// two numbers.
        /// </summary>
        [Test]
        public void ExponentsQuotedBracesAndXorEvaluate()
        {
            var inv = CultureInfo.InvariantCulture;
            Assert.AreEqual(2001m, Parser.ParseExpr("2e3+1", inv).Val);
            Assert.AreEqual(0.25m, Parser.ParseExpr("2.5e-1", inv).Val);
            Assert.AreEqual(true, Parser.ParseExpr("'a'<>''", inv).Val);
            Assert.AreEqual("a)", Parser.ParseExpr("'a'+')'", inv).Val);
            Assert.AreEqual(5, new Expression("Xor", new Xor(), 6m, 3m).Val);
        }

        /// <summary>
        /// Variables read, partly filled and given back, and a formula printed after its right
        /// operand was replaced by one of the same level.
        /// </summary>
        [Test]
        public void VariablesGivenBackAndReplacedOperandsKeepTheirMeaning()
        {
            var inv = CultureInfo.InvariantCulture;
            var withVars = Parser.ParseExpr("'x'+a+b", inv);
            var vars = withVars.Variables;
            vars["a"] = 3m;
            withVars.Variables = vars;
            Assert.AreEqual("x3", withVars.Val);

            var difference = Parser.ParseExpr("a-b", inv);
            difference.Rhs = Parser.ParseExpr("b-c", inv);
            Assert.AreEqual("a - ( b - c )", difference.Format(inv));
        }
    }
}
