using ALBELOR.CSS;
using ALBELOR.UI.React;
using NUnit.Framework;
using React = ALBELOR.UI.React.DOM;

namespace ALBELOR.Tests.UI.WebUI
{
    [TestFixture]
    public class PageBuilderTests
    {
        [Test]
        public void BuildsStaticPageFromVNodeTree()
        {
            var title = new Style("title");
            // Col and Row render as divs with the ALBELOR_fc and ALBELOR_fr classes, and a bare
            // string becomes text without a div.
            var node = React.Col(children: new VNode[] {
                React.Text("Prices <today>", title),
                React.Row(children: new VNode[] { React.Text("a"), "b" }) });
            var rules = new[] { new Rule(new Style(".title"), new Declaration("color", "red")) };

            // The script is placed in a script element at the end of the body.
            var html = new PageBuilder(node, rules, script: "init();").Build().Replace("\r\n", "\n");

            StringAssert.Contains(".title \n{\n    color: red;\n}\n", html);
            StringAssert.Contains("<body>\n<div class=\"ALBELOR_fc\"><div class=\"title\">Prices &lt;today&gt;</div>"
                + "<div class=\"ALBELOR_fr\"><div>a</div>b</div></div>\n<script>init();</script>\n</body>", html);
        }
    }
}
