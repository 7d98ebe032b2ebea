/*
 * Turns a GDI+ GraphicsPath into an SVG path element: PathData builds the d attribute, followed by
 * the optional style, title and desc. PathData walks the path's points and type bytes together. It
 * emits M for a figure start, L, H or V for lines, C for each run of three Bezier points, and Z
 * when a point carries the close-subpath flag. previousPoint is the state that lets a line
 * collapse to H or V. The static PathData_ helpers each format one command, with numbers through
 * SVGDocument.WriteNumber and a trailing space, and PathData_Rectangle chains them. Subclasses set
 * _Path before calling the base GenSVG.
 */
namespace ALBELOR.SVG
{
  /// <summary>
  /// SVG路径类
  /// </summary>
  internal class SVGPath : SVGElement
  {
    #region 类变量

    /// <summary>
    /// 路径
    /// </summary>
    protected System.Drawing.Drawing2D.GraphicsPath _Path;

    #endregion

    #region 属性

    /// <summary>
    /// 路径
    /// </summary>
    internal System.Drawing.Drawing2D.GraphicsPath Path
    {
      get { return _Path; }
      set { _Path = value; }
    }

    #endregion

    #region 构造函数

    public SVGPath(System.Drawing.Drawing2D.GraphicsPath path)
    {
      _Path = path;
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 返回一个SVG
    /// </summary>
    internal override System.Xml.XmlNode GenSVG(System.Xml.XmlDocument xmlDoc)
    {
      System.Xml.XmlElement svgPath = xmlDoc.CreateElement("path", SVGDocument.XMLNS);
      svgPath.SetAttribute("id", Id);

      svgPath.SetAttribute("d", this.PathData(Path));

      // Style is optional; without it no style attribute is written and the SVG defaults apply.
      if (Style != null) svgPath.SetAttribute("style", Style.GetStyle());

      if (Title != null)
      {
        System.Xml.XmlElement svgTitle = xmlDoc.CreateElement("title", SVGDocument.XMLNS);
        svgTitle.InnerText = Title;
        svgPath.AppendChild(svgTitle);
      }

      if (Description != null)
      {
        System.Xml.XmlElement svgDesc = xmlDoc.CreateElement("desc", SVGDocument.XMLNS);
        svgDesc.InnerText = Description;
        svgPath.AppendChild(svgDesc);
      }

      return svgPath;
    }

    #endregion

    #region 私有方法

    /// <summary>
    /// 返回路径数据
    /// </summary>
    /// <param name="path">路径</param>
    /// <remarks>https://www.w3.org/TR/SVG/paths.html 路径元素部分</remarks>
    private string PathData(System.Drawing.Drawing2D.GraphicsPath path)
    {
      // A path with no points yields null instead of a command string.
      if (path.PathData == null || path.PathData.Points == null || path.PathData.Points.Length == 0) return null;

      // pathPoints is taken once for the loop bound; points and PathTypes are indexed in step, one
      // type byte per point.
      System.Drawing.PointF[] pathPoints = path.PathPoints;

      System.Text.StringBuilder pathData = new System.Text.StringBuilder();

      System.Drawing.PointF startPoint = System.Drawing.PointF.Empty;
      System.Drawing.PointF previousPoint = System.Drawing.PointF.Empty;

      for (int i = 0; i < pathPoints.Length; i++)
      {
        // The type byte combines the point kind in its low bits with the PathMarker and
        // CloseSubpath flags, so each supported flag combination has its own case; any other value
        // falls to default and is only traced.
        switch ((System.Drawing.Drawing2D.PathPointType)path.PathTypes[i])
        {
          case System.Drawing.Drawing2D.PathPointType.Start:
            #region 起始路径点

            // startPoint and previousPoint are reset for each figure so later H and V shortcuts
            // compare against the new start.
            startPoint = path.PathPoints[i];
            previousPoint = path.PathPoints[i];

            pathData.Append(PathData_MoveTo(path.PathPoints[i]));

            #endregion
            break;
          case System.Drawing.Drawing2D.PathPointType.Line:
          // A line point carrying PathMarker is handled like a plain line; the marker has no SVG
          // output.
          case System.Drawing.Drawing2D.PathPointType.Line | System.Drawing.Drawing2D.PathPointType.PathMarker:
            #region 直线路径点

            // X is tested first, so a zero-length line (both coordinates equal) is written as V;
            // for previous 10,20 and point 10,50 the output is V with 50 rather than L with 10 and
            // 50.
            if (previousPoint.X == path.PathPoints[i].X)
            {
              pathData.Append(PathData_LineTo_Vertical(path.PathPoints[i].Y));
            }
            else if (previousPoint.Y == path.PathPoints[i].Y)
            {
              pathData.Append(PathData_LineTo_Horizontal(path.PathPoints[i].X));
            }
            else
            {
              pathData.Append(PathData_LineTo(path.PathPoints[i]));
            }
            previousPoint = path.PathPoints[i];

            #endregion
            break;
          case System.Drawing.Drawing2D.PathPointType.Line | System.Drawing.Drawing2D.PathPointType.CloseSubpath:
          case System.Drawing.Drawing2D.PathPointType.Line | System.Drawing.Drawing2D.PathPointType.PathMarker | System.Drawing.Drawing2D.PathPointType.CloseSubpath:
            #region 直线终点路径点

            // Same shortening as a plain line, then Z ends the subpath.
            if (previousPoint.X == path.PathPoints[i].X)
            {
              pathData.Append(PathData_LineTo_Vertical(path.PathPoints[i].Y));
            }
            else if (previousPoint.Y == path.PathPoints[i].Y)
            {
              pathData.Append(PathData_LineTo_Horizontal(path.PathPoints[i].X));
            }
            else
            {
              pathData.Append(PathData_LineTo(path.PathPoints[i]));
            }

            pathData.Append(PathData_ClosePath());

            previousPoint = path.PathPoints[i];

            #endregion
            break;
          case System.Drawing.Drawing2D.PathPointType.Bezier3:
            #region 三次贝塞尔曲线路径点

            // A Bezier segment uses three consecutive points, two control points and the end
            // point; i is advanced twice here and the loop's own increment then moves past the end
            // point.
            System.Drawing.PointF b2 = path.PathPoints[i];
            System.Drawing.Drawing2D.PathPointType b2type = (System.Drawing.Drawing2D.PathPointType)path.PathTypes[i];
            i++;
            System.Drawing.PointF b3 = path.PathPoints[i];
            System.Drawing.Drawing2D.PathPointType b3type = (System.Drawing.Drawing2D.PathPointType)path.PathTypes[i];
            i++;
            System.Drawing.PointF b4 = path.PathPoints[i];
            System.Drawing.Drawing2D.PathPointType b4type = (System.Drawing.Drawing2D.PathPointType)path.PathTypes[i];

            // Only the third point's type decides whether a Z follows the curve; an unexpected
            // type there is traced and no curve is written.
            if (b4type == System.Drawing.Drawing2D.PathPointType.Bezier3 ||
                b4type == (System.Drawing.Drawing2D.PathPointType.Bezier3 | System.Drawing.Drawing2D.PathPointType.PathMarker))
              pathData.Append(PathData_CurveTo(b2, b3, b4));
            else if (b4type == (System.Drawing.Drawing2D.PathPointType.Bezier3 | System.Drawing.Drawing2D.PathPointType.CloseSubpath) ||
                     b4type == (System.Drawing.Drawing2D.PathPointType.Bezier3 | System.Drawing.Drawing2D.PathPointType.PathMarker | System.Drawing.Drawing2D.PathPointType.CloseSubpath))
            {
              pathData.Append(PathData_CurveTo(b2, b3, b4));
              pathData.Append(PathData_ClosePath());
            }
            else
            {
              System.Diagnostics.Trace.WriteLine("Unknown PathPointType '" + (int)b4type + "'");
            }

            // b4 becomes previousPoint so a following line can be shortened to H or V relative to
            // the curve end.
            previousPoint = b4;

            #endregion
            break;
          default:
            #region 未知路径点

            // Unknown types add nothing to d, so the data continues from the last command written.
            System.Diagnostics.Trace.WriteLine("Unknown PathPointType '" + (int)path.PathTypes[i] + "'");

            #endregion
            break;
        }
      }

      // Trim drops the trailing space every helper appends.
      return pathData.ToString().Trim();
    }


    /// <summary>
    /// 返回矩形的路径数据[闭合的路径]
    /// </summary>
    /// <param name="x">横坐标</param>
    /// <param name="y">纵坐标</param>
    /// <param name="width">宽度</param>
    /// <param name="height">高度</param>
    /// <returns>路径数据</returns>
    internal static string PathData_Rectangle(float x, float y, float width, float height)
    {
      return PathData_Rectangle(new System.Drawing.RectangleF(x, y, width, height));
    }
    /// <summary>
    /// 返回矩形的路径数据[闭合的路径]
    /// </summary>
    /// <param name="rectangle">矩形</param>
    /// <returns>路径数据</returns>
    internal static string PathData_Rectangle(System.Drawing.RectangleF rectangle)
    {
      // For x 10, y 20, width 30, height 40 this moves to 10,20, draws horizontally to 40,
      // vertically to 60, horizontally back to 10 and closes, leaving the last edge to Z.
      System.Text.StringBuilder pathData = new System.Text.StringBuilder();
      pathData.Append(PathData_MoveTo(rectangle.Left, rectangle.Top));
      pathData.Append(PathData_LineTo_Horizontal(rectangle.Right));
      pathData.Append(PathData_LineTo_Vertical(rectangle.Bottom));
      pathData.Append(PathData_LineTo_Horizontal(rectangle.Left));
      pathData.Append(PathData_ClosePath());
      return pathData.ToString();
    }

    /// <summary>
    /// 返回移动命令的路径数据
    /// </summary>
    /// <param name="point">点</param>
    /// <returns>路径数据</returns>
    internal static string PathData_MoveTo(System.Drawing.PointF point)
    {
      return PathData_MoveTo(point.X, point.Y);
    }
    /// <summary>
    /// 返回移动命令的路径数据
    /// </summary>
    /// <param name="x">横坐标</param>
    /// <param name="y">纵坐标</param>
    /// <returns>路径数据</returns>
    internal static string PathData_MoveTo(float x, float y)
    {
      // Each helper ends with a space so commands can be concatenated directly.
      System.Text.StringBuilder pathData = new System.Text.StringBuilder();
      pathData.Append("M");//M[start point] [移动命令; 此命令表示已将画笔移动到指定的坐标 x ；y]
      pathData.Append(SVGDocument.WriteNumber(x));
      pathData.Append(" ");
      pathData.Append(SVGDocument.WriteNumber(y));
      pathData.Append(" ");
      return pathData.ToString();
    }
    /// <summary>
    /// 返回绘制直线命令的路径数据
    /// </summary>
    /// <param name="point">点</param>
    /// <returns>路径数据</returns>
    internal static string PathData_LineTo(System.Drawing.PointF point)
    {
      return PathData_LineTo(point.X, point.Y);
    }
    /// <summary>
    /// 返回绘制直线命令的路径数据
    /// </summary>
    /// <param name="x">横坐标</param>
    /// <param name="y">纵坐标</param>
    /// <returns>路径数据</returns>
    internal static string PathData_LineTo(float x, float y)
    {
      System.Text.StringBuilder pathData = new System.Text.StringBuilder();
      pathData.Append("L");//L[x y] [线命令; 此命令绘制一条穿过指定点的线]
      pathData.Append(SVGDocument.WriteNumber(x));
      pathData.Append(" ");
      pathData.Append(SVGDocument.WriteNumber(y));
      pathData.Append(" ");
      return pathData.ToString();
    }
    /// <summary>
    /// 返回绘制水平直线命令的路径数据
    /// </summary>
    /// <param name="x">横坐标</param>
    /// <returns>路径数据</returns>
    internal static string PathData_LineTo_Horizontal(float x)
    {
      System.Text.StringBuilder pathData = new System.Text.StringBuilder();
      pathData.Append("H");//H[x] [水平线命令; 此命令绘制一条穿过指定 x 点的水平线。 当前 Gdi + 图案终点的 y 坐标保持不变 ]
      pathData.Append(SVGDocument.WriteNumber(x));
      pathData.Append(" ");
      return pathData.ToString();
    }
    /// <summary>
    /// 返回绘制垂直直线命令的路径数据
    /// </summary>
    /// <param name="y">y坐标</param>
    /// <returns>路径数据</returns>
    internal static string PathData_LineTo_Vertical(float y)
    {
      System.Text.StringBuilder pathData = new System.Text.StringBuilder();
      pathData.Append("V");//V[y] [垂直线命令; 此命令绘制一条穿过指定 y 点的垂直线。 当前 Gdi + 图案终点的 x 坐标保持不变 ]
      pathData.Append(SVGDocument.WriteNumber(y));
      pathData.Append(" ");
      return pathData.ToString();
    }
    /// <summary>
    /// 返回绘制贝塞尔曲线命令的路径数据
    /// </summary>
    /// <param name="endPoint">终点</param>
    /// <param name="b2">2次控制点</param>
    /// <param name="b3">3次控制点</param>
    /// <returns>路径数据</returns>
    internal static string PathData_CurveTo(System.Drawing.PointF b2, System.Drawing.PointF b3, System.Drawing.PointF endPoint)
    {
      // Arguments are in SVG order: first control point, second control point, then end point; the
      // start is the current point left by the previous command.
      System.Text.StringBuilder pathData = new System.Text.StringBuilder();
      pathData.Append("C");//C [特施点2 特施点3 端点3] [贝塞尔曲线命令; 此命令绘制从终点到 x y的曲线。 b1 x b1 y 和 b2 x b2 y 是曲线起始点和终点的控制点]
      pathData.Append(SVGDocument.WriteNumber(b2.X));
      pathData.Append(" ");
      pathData.Append(SVGDocument.WriteNumber(b2.Y));
      pathData.Append(" ");
      pathData.Append(SVGDocument.WriteNumber(b3.X));
      pathData.Append(" ");
      pathData.Append(SVGDocument.WriteNumber(b3.Y));
      pathData.Append(" ");
      pathData.Append(SVGDocument.WriteNumber(endPoint.X));
      pathData.Append(" ");
      pathData.Append(SVGDocument.WriteNumber(endPoint.Y));
      pathData.Append(" ");
      return pathData.ToString();
    }
    /// <summary>
    /// 返回路径闭合命令
    /// </summary>
    /// <returns>路径数据</returns>
    internal static string PathData_ClosePath()
    {
      return "Z ";//Z [z命令：此命令关闭当前子路径]
    }

    #endregion
  }
}
