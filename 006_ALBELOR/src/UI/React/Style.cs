using ALBELOR.CSS;

namespace ALBELOR.UI.React
{
    /// <summary>
    /// A CSS style given either as a full selector or as a class name; SelectorText adds the
    /// leading '.' only for the class-name case.
    /// </summary>
    public class Style : IRulePart
    {
        public string CSSName;
        public readonly string Selector;
        public string SelectorText => Selector ?? ("." + CSSName);

        public override string ToString()
        {
            return Selector ?? CSSName;
        }

        public Style(string selector)
        {
            Selector = selector;
        }

        public Style()
        {
        }

        /// <summary>
        /// Joins both styles' text with a space into a new selector-based Style; when either side
        /// is null, the other is returned unchanged.
        /// </summary>
        public static Style operator &(Style a, Style b)
        {
            if (a != null && b != null)
                return new Style(string.Join(" ", a.ToString(), b.ToString()));
            return a ?? b;
        }
    }
}
