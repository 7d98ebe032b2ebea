/*
 * Writes a rectangle by turning its bounds into a GraphicsPath at each GenSVG call and handing it
 * to SVGPath. SVGPath's H/V shortening makes the d data M, H, V, H and Z for this axis-aligned
 * shape.
 */
namespace ALBELOR.SVG
{
  /// <summary>
  /// SVG矩形类
  /// </summary>
  internal class SVGRectangle : SVGPath
  {
    #region 类变量

    /// <summary>
    /// 矩形
    /// </summary>
    private System.Drawing.RectangleF _Rectangle;

    #endregion

    #region 属性

    /// <summary>
    /// 矩形
    /// </summary>
    internal System.Drawing.RectangleF Rectangle
    {
      get { return _Rectangle; }
      set { _Rectangle = value; }
    }

    #endregion

    #region 构造函数

    /// <summary>
    /// The path is built later from Rectangle, so the base gets null.
    /// </summary>
    public SVGRectangle(System.Drawing.RectangleF rectangle)
      : base(null)
    {
      _Rectangle = rectangle;
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 返回一个SVG
    /// </summary>
    internal override System.Xml.XmlNode GenSVG(System.Xml.XmlDocument xmlDoc)
    {
      System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
      path.AddRectangle(Rectangle);
      _Path = path;

      return base.GenSVG(xmlDoc);
    }

    #endregion
  }
}
