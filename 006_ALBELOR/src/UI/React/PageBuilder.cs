using ALBELOR.CSS;
using ALBELOR.UI.Web;

namespace ALBELOR.UI.React
{
    public class PageBuilder
    {
        /// <summary>
        /// The default CSS of the served app page (layout classes) and the rules rendered to CSS go
        /// in the head; script and head are optional and left out when null.
        /// </summary>
        public PageBuilder(VNode vnode, Rule[] rules, string script = null, string head = null) { Node = vnode; Rules = rules; Script = script; Head = head; }
        VNode Node;
        Rule[] Rules;
        string Script;
        string Head;
        public HTMLElement HTML { get; private set; }
        public string Build()
        {
            // Node must not be null: BuildHtmlElementFromNode then returns null, and reading
            // InnerHTML throws.
            HTML = Engine.BuildHtmlElementFromNode(Node);
            var css = Generator.GetCSS(Rules);
            string script = (Script != null) ? $"<script>{Script}</script>" : null;
            return $@"<html>
<head>
{Head}
<style type=""text/css"">
{HTMLAdapter.html_defaultcss}
{css}
</style>
</head>
<body>
{HTML.InnerHTML}
{script}
</body>
</html>";
        }
    }
}
