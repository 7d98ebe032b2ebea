/*
 * Represents one run of SVG text anchored at a point. GenSVG writes it as a text element carrying
 * its id, position and optional style, and adds optional title and desc children. Its Font is kept
 * on the inherited Style, which is created on the first font assignment.
 */
using ALBELOR.Sys;
using System.Drawing;
using System.Xml;
using WF = System.Windows.Forms;
namespace ALBELOR.SVG
{
    // w3c Scalable Vector Graphics (SVG) 1.1 Specification
    // http://www.w3.org/TR/2003/REC-SVG11-20030114/
    internal class SVGText : SVGElement
    {
        private PointF _StartPoint;
        private string _Text;

        internal PointF StartPoint
        {
            get
            {
                return _StartPoint;
            }
            set
            {
                _StartPoint = value;
            }
        }

        internal string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
            }
        }

        internal Font Font
        {
            // No Style means no font, rather than a default one.
            get { if (this.Style == null) return null; else return Style.Font; }
            set { if (this.Style == null) this.Style = new SVGStyle(); Style.Font = value; }
        }

        public SVGText(PointF startPoint, string text)
        {
            _StartPoint = startPoint;
            _Text = text;
        }

        internal override XmlNode GenSVG(XmlDocument xmlDoc)
        {
            XmlElement node = xmlDoc.CreateElement("text", SVGDocument.XMLNS);
            node.SetAttribute("id", this.Id);
            node.SetAttribute("x", SVGDocument.WriteNumber(this.StartPoint.X));
            node.SetAttribute("y", SVGDocument.WriteNumber(this.StartPoint.Y));

            if (null != this.Style)
                node.SetAttribute("style", this.Style.GetStyle());

            // Setting InnerText replaces all child nodes, so the text must be written before title
            // and desc are appended, or they would be erased.
            node.InnerText = this.Text;

            if (null != Title)
            {
                XmlElement xtitle = xmlDoc.CreateElement("title", SVGDocument.XMLNS);
                xtitle.InnerText = Title;
                node.AppendChild(xtitle);
            }

            if (null != Description)
            {
                XmlElement xdesc = xmlDoc.CreateElement("desc", SVGDocument.XMLNS);
                xdesc.InnerText = Description;
                node.AppendChild(xdesc);
            }

            return node;
        }
    }
}
