/*
 * Turns an SVG document into a symbol element with an id so the icon can be defined once and drawn
 * through a use reference. The symbol text is built on first request and cached.
 */
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace ALBELOR.UI.React
{
    public class SVGIcon
    {
        public readonly string SVG, ID;
        public SVGIcon(string svg, string id = null)
        {
            SVG = svg;
            // Without an id, a new GUID is used, so each such icon gets a different id.
            ID = id ?? System.Guid.NewGuid().ToString();
        }
        string _Symbol;
        public string GetSVGSymbol()
        {
            if (null == _Symbol)
            {
                // Throws if the text is not well-formed XML or the root lacks a viewBox attribute.
                XElement token = XDocument.Parse(SVG).Root;
                token = IgnoreNamespace(token);
                string box = token.Attribute("viewBox").Value;
                string children = string.Join(null, token.Nodes().Select(x => x.ToString()));
                _Symbol = $"<symbol id=\"{ID}\" viewBox=\"{box}\">{children}</symbol>";
            }
            return _Symbol;
        }
        /// <summary>
        /// Rebuilds the tree with local names only; attributes are copied unchanged, and text nodes
        /// are not copied.
        /// </summary>
        static XElement IgnoreNamespace(XElement element)
        {
            return new XElement("" + element.Name.LocalName,
                from e in element.Elements()
                select IgnoreNamespace(e),
                element.Attributes());
        }
        public string GetUse()
        {
            return "<use xlink:href=\"#" + ID + "\" />";
        }
        /// <summary>
        /// Collects the values of T's public static fields whose declared type is exactly SVGIcon.
        /// </summary>
        public static SVGIcon[] GetIconsOf<T>()
        {
            return typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(SVGIcon))
                .Select(f => f.GetValue(null))
                .Cast<SVGIcon>().ToArray();
        }
    }
}
