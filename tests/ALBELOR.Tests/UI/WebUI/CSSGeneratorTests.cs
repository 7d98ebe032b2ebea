using ALBELOR.CSS;
using ALBELOR.UI.React;
using NUnit.Framework;
using CSSDOM = ALBELOR.CSS.DOM;

namespace ALBELOR.Tests.UI.WebUI
{
    [TestFixture]
    public class CSSGeneratorTests
    {
        /// <summary>
        /// Style names get the "app_" prefix from this namespace.
        /// </summary>
        [NameSpace("app")]
        public class Styles
        {
            public static Style Button;
            /// <summary>
            /// A prefixed Name takes the lower-case form "active", giving "app_active".
            /// </summary>
            [Name(prefix: true)]
            public static Style Active;
            /// <summary>
            /// An explicit name is used as is, without the namespace prefix.
            /// </summary>
            [Name("panel")]
            public static Style Panel;

            /// <summary>
            /// Registration fills in the static Style fields, so it must run before Rules reads
            /// them.
            /// </summary>
            static Styles()
            {
                CSSDOM.RegisterStyles<Styles>();
            }

            /// <summary>
            /// Panel takes over Button's declarations, its hover rule included, and adds its own.
            /// </summary>
            public static Rule[] Rules => CSSDOM.RuleSet(
                CSSDOM.Def(Button, CSSDOM.Color("red"), CSSDOM.AndDef(":hover", CSSDOM.Color("blue"))),
                CSSDOM.Def(Panel, Button, CSSDOM.Padding("1rem")),
                CSSDOM.MediaQuery("(max-width: 600px)", CSSDOM.Def(Active, CSSDOM.FontSize("2rem"))));
        }

        [Test]
        public void GeneratesCSSFromTypedStyles()
        {
            // The callback replaces declarations starting with "padding"; returning null keeps the
            // others. CRLF is normalized so the text compares on any platform.
            var css = Generator.GetCSS(Styles.Rules, d => d.StartsWith("padding") ? "padding: 16px;" : null)
                .Replace("\r\n", "\n");

            Assert.AreEqual("app_Button", Styles.Button.CSSName);
            Assert.AreEqual("app_active", Styles.Active.CSSName);
            Assert.AreEqual(
                ".app_Button \n{\n    color: red;\n}\n" +
                ".app_Button:hover \n{\n    color: blue;\n}\n" +
                ".panel \n{\n    color: red;\n    padding: 16px;\n}\n" +
                ".panel:hover \n{\n    color: blue;\n}\n" +
                "@media (max-width: 600px) \n{\n    .app_active \n    {\n        font-size: 2rem;\n    }\n}\n",
                css);
        }

        [Test]
        public void MediaQueryNestedInRuleKeepsParentSelector()
        {
            // A media query inside a rule uses the parent selector plus the AndDef suffix.
            var rules = CSSDOM.RuleSet(
                CSSDOM.Def(Styles.Button, CSSDOM.MediaQuery("(max-width: 600px)", CSSDOM.AndDef(":hover", CSSDOM.Color("blue")))));
            var css = Generator.GetCSS(rules).Replace("\r\n", "\n");

            StringAssert.EndsWith("@media (max-width: 600px) \n{\n    .app_Button:hover \n    {\n        color: blue;\n    }\n}\n", css);
        }
    }
}
