/*
 * Writes a closed polygon from its vertex array. Each GenSVG call builds a fresh GraphicsPath,
 * stores it in the inherited _Path, and lets SVGPath write the path element. AddPolygon closes the
 * figure, so the d data ends in Z.
 */
namespace ALBELOR.SVG
{
  /// <summary>
  /// SVG多边形类
  /// </summary>
  /// <remarks>
  /// polygon元素定义任何闭合的直线形状 - 用一组直线段包围的形状。
  /// 在几何术语中，多边形由至少3个不在同一直线上的点 - 顶点构成，有一条路径链接这些顶点，并且最后一个顶点链接回到第一个顶点。
  /// 确定的区域可以包括一个孔：一个未定义的区域。
  /// </remarks>
  internal class SVGPolygon : SVGPath
  {
    #region 类变量

    /// <summary>
    /// 多边形点集
    /// </summary>
    private System.Drawing.PointF[] _Points;

    #endregion

    #region 属性

    /// <summary>
    /// 多边形点集
    /// </summary>
    internal System.Drawing.PointF[] Points
    {
      get { return _Points; }
      set { _Points = value; }
    }

    #endregion

    #region 构造函数

    /// <summary>
    /// No path exists until GenSVG builds one, so null is passed to the base constructor.
    /// </summary>
    public SVGPolygon(System.Drawing.PointF[] points)
      : base(null)
    {
      _Points = points;
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 返回一个SVG
    /// </summary>
    internal override System.Xml.XmlNode GenSVG(System.Xml.XmlDocument xmlDoc)
    {
      System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
      path.AddPolygon(Points);
      _Path = path;

      return base.GenSVG(xmlDoc);
    }

    #endregion
  }
}
