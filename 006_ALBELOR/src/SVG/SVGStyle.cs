/*
 * Holds the stroke, fill and font settings of one drawn element, filled either from a GDI+ Pen or
 * from a Brush. GetStyle turns them into a CSS style string of property:value; pairs. Stroke
 * settings are written only when a stroke colour is set; otherwise the string gets stroke:none.
 * Solid fills write rgb and opacity. Linear and radial fills only refer to FillGradient by
 * url(#id), so that gradient's element must be written elsewhere with the same id. Pen values pass
 * through GetLineCap and GetLineJoin, and a linear brush's angle is recovered by GetAngle.
 */
namespace ALBELOR.SVG
{
  /// <summary>
  /// SVG样式类
  /// </summary>
  internal class SVGStyle
  {
    #region 类变量

    /// <summary>
    /// 填充样式
    /// </summary>
    internal enum Fillstyle
    {
      solid,//实心（色）
      linear,//线性渐变
      radial,//椭圆渐变
    }

    /// <summary>
    /// Empty means no solid fill; a FillOpacity of 1 is opaque and is not written.
    /// </summary>
    private System.Drawing.Color _FillColor = System.Drawing.Color.Empty;
    private float _FillOpacity = 1;

    private Fillstyle _FillStyle = Fillstyle.solid;
    private SVGGradient _FillGradient = null;

    /// <summary>
    /// 断开样式
    /// </summary>
    internal enum LineCap
    {
      inherit,//继承
      butt,//线段端点样式为平切，不延伸路径端点。stroke线条末端和路径顶点及开始点重合时采用的样式，还支持round和square选项。
      round,//使线条末端为弧形，circle圆是一个直径与stroke线条宽度相同的圆。
      square//使线条末端有伸出，伸出路径端点之外形成一个方形，伸出长度为stroke线条宽度的一半。
    }
    /// <summary>
    /// 链接样式
    /// </summary>
    internal enum LineJoin
    {
      inherit,//继承
      miter,//连接处为尖变。结点为尖角形。
      round,//连接处为弧形。结点为圆角形。
      bevel//连接处为斜面口。结点为斜面体。（当角的尖端比路径的宽度大时才会显示）
    }

    /// <summary>
    /// inherit makes GetStyle omit the property; a miter limit of 0 is below the SVG minimum of 1
    /// and is omitted too.
    /// </summary>
    internal LineCap _StrokeLineCap = LineCap.inherit;
    internal LineJoin _StrokeLineJoin = LineJoin.inherit;
    internal float _StrokeMiterlimit = 0F;

    private System.Drawing.Color _StrokeColor = System.Drawing.Color.Empty;
    /// <summary>
    /// null means a solid stroke; when set from a Pen the values are absolute lengths, already
    /// scaled by the pen width.
    /// </summary>
    private float[] _StrokeDashArray = null;
    private float _StrokeDashOffset = 0F;
    private float _StrokeOpacity = 1F;
    /// <summary>
    /// 0 leaves stroke-width out of the style.
    /// </summary>
    private float _StrokeWidth = 0F;


    //SVG font
    private System.Drawing.Font _Font = null;

    #endregion

    #region 属性

    /// <summary>
    /// 是否填充
    /// </summary>
    internal bool Fill
    {
      get
      {
        // True only when the current style has something to paint: a non-Empty colour for solid, a
        // gradient object for linear and radial.
        switch (FillStyle)
        {
          case Fillstyle.solid:
            return (FillColor != default(System.Drawing.Color) && FillColor != System.Drawing.Color.Empty);
          case Fillstyle.linear:
          case Fillstyle.radial:
            return (FillGradient != null);
        }

        return false;
      }
    }
    /// <summary>
    /// 填充色
    /// </summary>
    internal System.Drawing.Color FillColor
    {
      get { return _FillColor; }
      set { _FillColor = value; }
    }
    /// <summary>
    /// 填充渐变色
    /// </summary>
    internal SVGGradient FillGradient
    {
      get { return _FillGradient; }
      set { _FillGradient = value; }
    }
    /// <summary>
    /// 填充样式
    /// </summary>
    internal Fillstyle FillStyle
    {
      get { return _FillStyle; }
      set { _FillStyle = value; }
    }
    /// <summary>
    /// 填充透明度
    /// </summary>
    internal float FillOpacity
    {
      get { return _FillOpacity; }
      set { _FillOpacity = value; }
    }
    /// <summary>
    /// 是否描边
    /// </summary>
    internal bool Stroke
    {
      // Depends on colour alone; a width of 0 still counts as a stroke.
      get { return (StrokeColor != default(System.Drawing.Color) && StrokeColor != System.Drawing.Color.Empty); }
    }
    /// <summary>
    /// 描边色
    /// </summary>
    internal System.Drawing.Color StrokeColor
    {
      get { return _StrokeColor; }
      set { _StrokeColor = value; }
    }
    internal float[] StrokeDashArray
    {
      get { return _StrokeDashArray; }
      set { _StrokeDashArray = value; }
    }
    internal float StrokeDashOffset
    {
      get { return _StrokeDashOffset; }
      set { _StrokeDashOffset = value; }
    }
    internal LineCap StrokeLineCap
    {
      get { return _StrokeLineCap; }
      set { _StrokeLineCap = value; }
    }
    internal LineJoin StrokeLineJoin
    {
      get { return _StrokeLineJoin; }
      set { _StrokeLineJoin = value; }
    }
    internal float StrokeMiterlimit
    {
      get { return _StrokeMiterlimit; }
      set { _StrokeMiterlimit = value; }
    }
    /// <summary>
    /// 描边透明度
    /// </summary>
    internal float StrokeOpacity
    {
      get { return _StrokeOpacity; }
      set { _StrokeOpacity = value; }
    }
    /// <summary>
    /// 描边宽度
    /// </summary>
    internal float StrokeWidth
    {
      get { return _StrokeWidth; }
      set { _StrokeWidth = value; }
    }

    /// <summary>
    /// 字体
    /// </summary>
    internal System.Drawing.Font Font
    {
      get { return _Font; }
      set { _Font = value; }
    }

    #endregion

    #region 构造函数

    public SVGStyle()
    {
    }
    public SVGStyle(System.Drawing.Pen pen)
    {
      StrokeColor = pen.Color;
      float colorA = StrokeColor.A;
      // Opacity is alpha over 255 as a float, e.g. A 128 gives about 0.502.
      StrokeOpacity = (colorA / 255);
      StrokeWidth = pen.Width;
      StrokeLineJoin = GetLineJoin(pen.LineJoin);
      // Only the start cap is mapped, as SVG has one linecap for both ends.
      StrokeLineCap = GetLineCap(pen.StartCap);
      StrokeMiterlimit = pen.MiterLimit;
      if (pen.DashStyle != System.Drawing.Drawing2D.DashStyle.Solid)
      {
        // GDI+ dash lengths are multiples of the pen width while SVG's are absolute, so each is
        // scaled: pattern 3,1 on a 2-wide pen becomes 6,2.
        StrokeDashArray = pen.DashPattern;
        for (int i = 0; i < StrokeDashArray.Length; i++) StrokeDashArray[i] *= pen.Width;
      }
      StrokeDashOffset = pen.DashOffset;
    }
    public SVGStyle(System.Drawing.Brush brush)
    {
      // Other brush types, such as texture or hatch brushes, keep the defaults: solid style with
      // an Empty colour, so Fill is false and GetStyle writes fill:none.
      if (brush is System.Drawing.SolidBrush)
      {
        System.Drawing.SolidBrush solidBrush = brush as System.Drawing.SolidBrush;
        FillStyle = Fillstyle.solid;
        FillColor = solidBrush.Color;
        float colorA = FillColor.A;
        FillOpacity = (colorA / 255);
      }
      else if (brush is System.Drawing.Drawing2D.LinearGradientBrush)
      {
        System.Drawing.Drawing2D.LinearGradientBrush linearBrush = brush as System.Drawing.Drawing2D.LinearGradientBrush;
        FillStyle = Fillstyle.linear;
        // The new gradient receives the brush's end colours and the angle GetAngle recovers from
        // the brush transform.
        SVGLinearGradient svgGradient = new SVGLinearGradient();
        //渐变色
        if (linearBrush.LinearColors != null && linearBrush.LinearColors.Length != 0)
        {
          // Only the first and last LinearColors become the two stops; any blend between them is
          // dropped.
          System.Drawing.Color color1 = linearBrush.LinearColors[0];
          System.Drawing.Color color2 = linearBrush.LinearColors[linearBrush.LinearColors.Length - 1];
          svgGradient.Color1 = color1;
          svgGradient.Color2 = color2;
        }
        //角度
        svgGradient.Angle = GetAngle(linearBrush);
        FillGradient = svgGradient;
      }
      else if (brush is System.Drawing.Drawing2D.PathGradientBrush)
      {
        System.Drawing.Drawing2D.PathGradientBrush radialBrush = brush as System.Drawing.Drawing2D.PathGradientBrush;
        FillStyle = Fillstyle.radial;
        SVGRadialGradient svgGradient = new SVGRadialGradient();
        // CenterColor is the 0% stop and the last SurroundColors entry the 100% stop, falling back
        // to the centre colour so the outer stop is never left Empty.
        svgGradient.Color1 = radialBrush.CenterColor;
        if (radialBrush.SurroundColors != null && radialBrush.SurroundColors.Length != 0)//环绕色
          svgGradient.Color2 = radialBrush.SurroundColors[radialBrush.SurroundColors.Length - 1];
        else
          svgGradient.Color2 = svgGradient.Color1;
        FillGradient = svgGradient;
      }
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 取得样式
    /// </summary>
    /// <remarks>https://www.w3.org/TR/SVG/styling.html 样式化SVG</remarks>
    internal string GetStyle()
    {
      System.Text.StringBuilder style = new System.Text.StringBuilder();
      #region Pen[样式]

      //https://www.w3.org/TR/SVG/painting.html#StrokeProperty 笔画属性

      if (StrokeColor != default(System.Drawing.Color) && StrokeColor != System.Drawing.Color.Empty)
      {
        // The stroke colour is written as rgb(), with alpha carried separately in stroke-opacity.
        string r = StrokeColor.R.ToString();
        string g = StrokeColor.G.ToString();
        string b = StrokeColor.B.ToString();

        style.Append("stroke:rgb(");//轮廓色<RGB模式>
        style.Append(r);
        style.Append(",");
        style.Append(g);
        style.Append(",");
        style.Append(b);
        style.Append(");");

        // Opacity 1 is left out; opacity 0 is written so a fully transparent stroke stays invisible.
        if (StrokeOpacity >= 0 && StrokeOpacity < 1)//透明度有效
        {
          style.Append("stroke-opacity:");
          style.Append(SVGDocument.WriteNumber(StrokeOpacity));
          style.Append(";");
        }

        // A width of 0 or below is left out, so the SVG default width applies.
        if (StrokeWidth > 0)
        {
          style.Append("stroke-width:");
          style.Append(SVGDocument.WriteNumber(StrokeWidth));
          style.Append(";");
        }
        if (StrokeDashArray != null && StrokeDashArray.Length != 0)
        {
          string dashes = null;
          // Dashes are joined with commas and the trailing comma removed, so 6 and 2 become
          // stroke-dasharray:6,2 (numbers through WriteNumber).
          foreach (float dash in StrokeDashArray) dashes += SVGDocument.WriteNumber(dash) + ",";
          if (dashes != null)
          {
            dashes = dashes.Substring(0, dashes.Length - 1);
            style.Append("stroke-dasharray:");
            style.Append(dashes);
            style.Append(";");

            // The offset is written only with a dash array and only when it is non-zero.
            if (StrokeDashOffset != 0)
            {
              style.Append("stroke-dashoffset:");
              style.Append(SVGDocument.WriteNumber(StrokeDashOffset));
              style.Append(";");
            }
          }
        }
        if (StrokeLineCap != LineCap.inherit)
        {
          style.Append("stroke-linecap:");
          // The enum members are named in lower case, so ToString gives the SVG keyword itself,
          // e.g. round.
          style.Append(this.StrokeLineCap.ToString());
          style.Append(";");
        }
        if (StrokeLineJoin != LineJoin.inherit)
        {
          style.Append("stroke-linejoin:");
          style.Append(this.StrokeLineJoin.ToString());
          style.Append(";");
        }
        // SVG requires a miter limit of at least 1, so the default 0 and smaller values are left
        // out.
        if (StrokeMiterlimit >= 1)
        {
          style.Append("stroke-miterlimit:");
          style.Append(SVGDocument.WriteNumber(StrokeMiterlimit));
          style.Append(";");
        }
      }
      else
      {
        // Without a stroke colour none of the pen settings are written.
        style.Append("stroke:none;");//不描边
      }

      #endregion
      #region 填充色[样式]

      if (FillStyle == Fillstyle.solid)
      {
        if (FillColor != default(System.Drawing.Color) && FillColor != System.Drawing.Color.Empty)
        {
          string r = FillColor.R.ToString();
          string g = FillColor.G.ToString();
          string b = FillColor.B.ToString();

          style.Append("fill:rgb(");//填充色<RGB模式>
          style.Append(r);
          style.Append(",");
          style.Append(g);
          style.Append(",");
          style.Append(b);
          style.Append(");");

          // Values from 0 up to just below 1 are written; 1 and anything outside that range are
          // omitted.
          if (FillOpacity >= 0 && FillOpacity < 1)//透明度有效
          {
            style.Append("fill-opacity:");
            style.Append(SVGDocument.WriteNumber(FillOpacity));
            style.Append(";");
          }
        }
        else
        {
          style.Append("fill:none;");//不填充
        }
      }
      else if (FillStyle == Fillstyle.linear || FillStyle == Fillstyle.radial)//渐变
      {
        if (FillGradient != null)
        {
          // Only the id is referenced; the gradient element with that id must exist in the
          // document for the fill to show.
          string gradientId = FillGradient.Id;
          style.Append("fill:url(#");
          style.Append(gradientId);
          style.Append(");");
        }
        else
        {
          style.Append("fill:none;");//不填充
        }
      }

      #endregion
      #region 字体样式

      if (Font != null)
      {
        // The family name is wrapped in single quotes so names with spaces stay one value.
        string fontFamily = Font.FontFamily.Name;
        style.Append("font-family:'");
        style.Append(fontFamily);
        style.Append("';");

        // For a 12 pt font: 12 * 96 / 72 = 16 px.
        float fontSize = Font.Unit == System.Drawing.GraphicsUnit.Pixel ? Font.Size : Font.SizeInPoints * 96F / 72F;
        style.Append("font-size:");
        style.Append(SVGDocument.WriteNumber(fontSize));
        // The size is converted to CSS px (96 per inch) unless the font already uses pixels.
        style.Append("px;");

        string fontStyle = null;
        if (Font.Italic) fontStyle = "italic";//斜体
        if (fontStyle != null)
        {
          style.Append("font-style:");
          style.Append(fontStyle);
          style.Append(";");
        }

        string fontWeight = null;
        if (Font.Bold) fontWeight = "bold";//粗体
        if (fontWeight != null)
        {
          style.Append("font-weight:");
          style.Append(fontWeight);
          style.Append(";");
        }

        string fontDecoration = null;
        if (Font.Strikeout) fontDecoration = "line-through";//删除线
        if (Font.Underline)
        {
          // Strikeout and underline together give text-decoration:line-through underline.
          if (fontDecoration != null) fontDecoration += " underline"; else fontDecoration = "underline";
        }
        if (fontDecoration != null)
        {
          style.Append("text-decoration:");
          style.Append(fontDecoration);
          style.Append(";");
        }
      }

      #endregion

      return style.ToString();
    }

    /// <summary>
    /// 返回线终点的样式
    /// </summary>
    private static LineCap GetLineCap(System.Drawing.Drawing2D.LineCap linecap)
    {
      // Anchor variants map to their plain shapes; flat, triangle and all other caps become butt.
      switch (linecap)
      {
        case System.Drawing.Drawing2D.LineCap.Round:
        case System.Drawing.Drawing2D.LineCap.RoundAnchor:
          return LineCap.round;
        case System.Drawing.Drawing2D.LineCap.Square:
        case System.Drawing.Drawing2D.LineCap.SquareAnchor:
          return LineCap.square;
        default:
          return LineCap.butt;
      }
    }
    /// <summary>
    /// 返回线连接样式
    /// </summary>
    private static LineJoin GetLineJoin(System.Drawing.Drawing2D.LineJoin linejoin)
    {
      // MiterClipped has no SVG equivalent and becomes miter; anything unmatched becomes inherit
      // and is not written.
      switch (linejoin)
      {
        case System.Drawing.Drawing2D.LineJoin.Bevel:
          return LineJoin.bevel;
        case System.Drawing.Drawing2D.LineJoin.Miter:
        case System.Drawing.Drawing2D.LineJoin.MiterClipped:
          return LineJoin.miter;
        case System.Drawing.Drawing2D.LineJoin.Round:
          return LineJoin.round;
        default:
          return LineJoin.inherit;
      }
    }

    #endregion

    #region 私有方法

    /// <summary>
    /// 取得角度
    /// </summary>
    /// <param name="brush">画刷</param>
    /// <returns>角度[角度值一个实数的角度]</returns>
    private float GetAngle(System.Drawing.Drawing2D.LinearGradientBrush brush)
    {
      // A missing rectangle, a null transform or an unexpected element count gives 0 degrees.
      if (brush == null || brush.Rectangle == default(System.Drawing.RectangleF) || brush.Transform == null) return 0F;
      if (brush.Transform.Elements == null || brush.Transform.Elements.Length != 6) return 0F;

      // The angle is found by search: each candidate from 0 to 359.9 in steps of 0.1 builds a
      // white-to-black brush over the same rectangle, and the first whose transform matches the
      // given brush's exactly wins. A brush whose angle is not on this grid, or that was
      // transformed afterwards, matches none and gives 0.
      System.Drawing.RectangleF testRectangle = brush.Rectangle;
      float e1 = brush.Transform.Elements[0];
      float e2 = brush.Transform.Elements[1];
      float e3 = brush.Transform.Elements[2];
      float e4 = brush.Transform.Elements[3];
      float offsetX = brush.Transform.Elements[4];
      float offsetY = brush.Transform.Elements[5];

      for (float angle = 0; angle < 360.0f; angle += 0.1f)
      {
        // Rounding to two decimals keeps the repeated float addition of 0.1 on the intended grid,
        // e.g. 0.3 instead of 0.30000001; the next step then continues from the rounded value.
        angle = (float)(System.Math.Round(angle, 2));
        // A new brush is made at each step and disposed after the test.
        using (System.Drawing.Drawing2D.LinearGradientBrush testBrush = new System.Drawing.Drawing2D.LinearGradientBrush(testRectangle, System.Drawing.Color.White, System.Drawing.Color.Black, angle))
        using (System.Drawing.Drawing2D.Matrix testTransform = testBrush.Transform)
        {
        // The offsets are compared first and the four matrix elements only if those match; all
        // comparisons are exact float equality.
        if (testTransform.OffsetX == offsetX && testTransform.OffsetY == offsetY)
        {
          float[] testElements = testTransform.Elements;
          if (testElements[0] == e1
             && testElements[1] == e2
             && testElements[2] == e3
             && testElements[3] == e4
             )
          {
            return angle;
          }
        }
        }
      }

      // No candidate on the grid matched, so 0 degrees.
      return 0;
    }

    #endregion
  }
}
