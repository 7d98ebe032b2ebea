/*
 * Writes a two-colour radialGradient element: a fixed circle centred at 50%,50% with radius 50%
 * and its focus at the centre. It holds a stop at 0% for Color1 and one at 100% for Color2. Stop
 * styles come from GetStopStyle, which writes an rgb stop-color and adds stop-opacity only when
 * alpha is below 255; an Empty colour leaves the stop without a style. The geometry is constant;
 * only the two colours vary.
 */
namespace ALBELOR.SVG
{
  /// <summary>
  /// 椭圆渐变色类
  /// </summary>
  internal class SVGRadialGradient : SVGGradient
  {
    #region 类变量

    /// <summary>
    /// 起始颜色
    /// </summary>
    private System.Drawing.Color _Color1 = System.Drawing.Color.Empty;
    /// <summary>
    /// 终止颜色
    /// </summary>
    private System.Drawing.Color _Color2 = System.Drawing.Color.Empty;

    #endregion

    #region 属性

    /// <summary>
    /// 起始颜色
    /// </summary>
    internal System.Drawing.Color Color1
    {
      get { return _Color1; }
      set { _Color1 = value; }
    }
    /// <summary>
    /// 起始颜色不透明度
    /// </summary>
    internal float ColorOpacity1
    {
      get
      {
        // A is converted to float so that, for example, A 64 gives about 0.251 rather than integer
        // 0.
        float alpha = Color1.A;
        return (alpha / 255);
      }
    }
    /// <summary>
    /// 终止颜色
    /// </summary>
    internal System.Drawing.Color Color2
    {
      get { return _Color2; }
      set { _Color2 = value; }
    }
    /// <summary>
    /// 终止颜色不透明度
    /// </summary>
    internal float ColorOpacity2
    {
      get
      {
        float alpha = Color2.A;
        return (alpha / 255);
      }
    }

    #endregion

    #region 构造函数

    public SVGRadialGradient()
    {
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 生成SVG
    /// </summary>
    internal override System.Xml.XmlNode GenSVG(System.Xml.XmlDocument xmlDoc)
    {
      System.Xml.XmlElement svgRadialGradient = xmlDoc.CreateElement("radialGradient", SVGDocument.XMLNS);
      svgRadialGradient.SetAttribute("id", Id);

      // Percentages are relative to the bounding box of the filled element, so the circle fits
      // that box whatever its size.
      svgRadialGradient.SetAttribute("cx", "50%");
      svgRadialGradient.SetAttribute("cy", "50%");
      svgRadialGradient.SetAttribute("r", "50%");
      svgRadialGradient.SetAttribute("fx", "50%");
      svgRadialGradient.SetAttribute("fy", "50%");

      #region 起始

      System.Xml.XmlElement stop1 = xmlDoc.CreateElement("stop", SVGDocument.XMLNS);
      stop1.SetAttribute("offset", "0%");
      string stopColor1 = GetStopStyle(Color1);
      if (stopColor1 != null) stop1.SetAttribute("style", stopColor1);
      svgRadialGradient.AppendChild(stop1);

      #endregion
      #region 终止

      System.Xml.XmlElement stop2 = xmlDoc.CreateElement("stop", SVGDocument.XMLNS);
      stop2.SetAttribute("offset", "100%");
      string stopColor2 = GetStopStyle(Color2);
      if (stopColor2 != null) stop2.SetAttribute("style", stopColor2);
      svgRadialGradient.AppendChild(stop2);

      #endregion

      return svgRadialGradient;
    }

    #endregion

    #region 私有方法

    /// <summary>
    /// 返回椭圆渐变色样式
    /// </summary>
    private string GetStopStyle(System.Drawing.Color color)
    {
      // An Empty colour gives no style; the stop keeps only its offset.
      if (color == default(System.Drawing.Color) || color == System.Drawing.Color.Empty) return null;

      float colorA = color.A;
      float opacity = (colorA / 255);

      System.Text.StringBuilder style = new System.Text.StringBuilder();
      style.Append("stop-color:");
      style.Append("rgb(");
      style.Append(color.R);
      style.Append(",");
      style.Append(color.G);
      style.Append(",");
      style.Append(color.B);
      style.Append(");");
      // A 255 divides to exactly 1, so opaque colours omit stop-opacity; A 128 writes about 0.502.
      if (opacity != 1)
      {
        style.Append("stop-opacity:");
        style.Append(SVGDocument.WriteNumber(opacity));
        style.Append(";");
      }

      return style.ToString();
    }

    #endregion
  }
}
