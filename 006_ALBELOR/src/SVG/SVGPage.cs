/*
 * Collects the drawn elements of one page and writes them as an SVG g element, with optional title
 * and desc children before the elements, which appear in the order they were added. An element
 * whose ClipBounds is not empty gets a clip-path attribute. It points to the clip that the owning
 * SVGDocument keeps in _ClipList under those same bounds, so that clip has to be registered there
 * before GenSVG runs. The document and bounds come from the constructor, and Width and Height are
 * read from those bounds.
 */
namespace ALBELOR.SVG
{
  /// <summary>
  /// SVG页面元素 g元素
  /// </summary>
  public class SVGPage
  {
    #region 类变量

    /// <summary>
    /// SVG文档
    /// </summary>
    private SVGDocument _Document = null;

    /// <summary>
    /// ID标识符
    /// </summary>
    private string _Id = null;
    /// <summary>
    /// 标题
    /// </summary>
    private string _Title = null;
    /// <summary>
    /// 说明
    /// </summary>
    private string _Description = null;
    /// <summary>
    /// 范围边界
    /// </summary>
    private System.Drawing.RectangleF _Rectangle;
    /// <summary>
    /// 图形元素集合
    /// </summary>
    public System.Collections.ArrayList _ElementList = new System.Collections.ArrayList();

    #endregion

    #region 属性

    /// <summary>
    /// SVG文档
    /// </summary>
    internal SVGDocument Document
    {
      get { return _Document; }
    }


    /// <summary>
    /// ID标识符
    /// </summary>
    internal string Id
    {
      get { return _Id; }
      set
      {
        _Id = value;
      }
    }
    /// <summary>
    /// 标题
    /// </summary>
    internal string Title
    {
      get { return _Title; }
      set { _Title = value; }
    }
    /// <summary>
    /// 说明
    /// </summary>
    internal string Description
    {
      get { return _Description; }
      set { _Description = value; }
    }
    /// <summary>
    /// 范围边界
    /// </summary>
    internal System.Drawing.RectangleF Rectangle
    {
      get { return _Rectangle; }
      set { _Rectangle = value; }
    }
    /// <summary>
    /// 宽度
    /// </summary>
    internal float Width
    {
      get { return Rectangle.Width; }
    }
    /// <summary>
    /// 高度
    /// </summary>
    internal float Height
    {
      get { return Rectangle.Height; }
    }
    /// <summary>
    /// 图形元素集合
    /// </summary>
    internal System.Collections.ArrayList ElementList
    {
      // Returns a new ArrayList each time, so callers and GenSVG walk a snapshot and changes made
      // to it do not reach the page.
      get { return new System.Collections.ArrayList(_ElementList); }
    }

    #endregion

    #region 构造函数

    public SVGPage(SVGDocument document, System.Drawing.RectangleF rectangle)
    {
      _Document = document;
      _Rectangle = rectangle;
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 添加图形元素
    /// </summary>
    /// <param name="element">图形元素</param>
    internal void AddElement(SVGElement element)
    {
      if (element == null) return;
      // Duplicates are dropped (Contains compares with Equals), so an element added twice is
      // written once.
      if (_ElementList.Contains(element)) return;
      _ElementList.Add(element);
    }

    /// <summary>
    /// 生成SVG
    /// </summary>
    public System.Xml.XmlNode GenSVG(System.Xml.XmlDocument xmlDoc)
    {
      System.Xml.XmlElement svgG = xmlDoc.CreateElement("g", SVGDocument.XMLNS);
      svgG.SetAttribute("id", Id);

      // title and desc go before the child elements; each is left out when null.
      if (Title != null)
      {
        System.Xml.XmlElement svgTitle = xmlDoc.CreateElement("title", SVGDocument.XMLNS);
        svgTitle.InnerText = Title;
        svgG.AppendChild(svgTitle);
      }

      if (Description != null)
      {
        System.Xml.XmlElement svgDesc = xmlDoc.CreateElement("desc", SVGDocument.XMLNS);
        svgDesc.InnerText = Description;
        svgG.AppendChild(svgDesc);
      }

      #region 图形元素

      foreach (SVGElement element in ElementList)
      {
        System.Xml.XmlElement svgElement = (System.Xml.XmlElement)element.GenSVG(xmlDoc);

        #region 修剪

        // Only non-empty clip bounds are looked up; elements with equal bounds share one clip,
        // written as url(#id).
        if (element.ClipBounds != System.Drawing.RectangleF.Empty)
        {
          SVGClip clip = null;
          clip = _Document._ClipList[element.ClipBounds];
          svgElement.SetAttribute("clip-path", "url(#" + clip.Id + ")");
        }

        #endregion

        svgG.AppendChild(svgElement);
      }

      #endregion

      return svgG;
    }

    #endregion
  }
}
