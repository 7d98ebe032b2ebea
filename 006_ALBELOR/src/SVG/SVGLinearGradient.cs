/*
 * Turns a two-colour linear gradient into an SVG linearGradient element with two stop children, at
 * 0% and 100%. The Angle property is stored modulo 360. At generation, SetAngle turns it into
 * x1/y1/x2/y2 percentages on a 100 by 100 box centred at 50,50. Each stop gets a style from
 * GetStopStyle, which is left off when the colour is Empty. The element's id comes from the base
 * class, so fills elsewhere can refer to it by that id.
 */
namespace ALBELOR.SVG
{
  /// <summary>
  /// 线性渐变色类
  /// </summary>
  internal class SVGLinearGradient : SVGGradient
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

    /// <summary>
    /// 角度
    /// </summary>
    private float _Angle = 0F;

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
        // A is read into a float first so the division below is floating point; for A 128 the
        // opacity is about 0.502, where integer division would give 0.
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
    /// <summary>
    /// 角度
    /// </summary>
    internal float Angle
    {
      get { return _Angle; }
      set
      {
        _Angle = value;
        // The C# remainder keeps the sign of the dividend: 450 becomes 90, 360 becomes 0, and -90
        // stays -90.
        _Angle %= 360;
      }
    }

    #endregion

    #region 构造函数

    public SVGLinearGradient()
    {
    }

    #endregion

    #region 公共方法

    /// <summary>
    /// 生成SVG
    /// </summary>
    internal override System.Xml.XmlNode GenSVG(System.Xml.XmlDocument xmlDoc)
    {
      System.Xml.XmlElement svgLinearGradient = xmlDoc.CreateElement("linearGradient", SVGDocument.XMLNS);
      svgLinearGradient.SetAttribute("id", Id);
      // SetAngle writes the x1, y1, x2 and y2 attributes straight onto the element; its return
      // value is not needed here.
      SetAngle(svgLinearGradient, Angle);

      #region 起始

      System.Xml.XmlElement stop1 = xmlDoc.CreateElement("stop", SVGDocument.XMLNS);
      stop1.SetAttribute("offset", "0%");
      string stopColor1 = GetStopStyle(Color1);
      if (stopColor1 != null) stop1.SetAttribute("style", stopColor1);
      svgLinearGradient.AppendChild(stop1);

      #endregion
      #region 终止

      System.Xml.XmlElement stop2 = xmlDoc.CreateElement("stop", SVGDocument.XMLNS);
      stop2.SetAttribute("offset", "100%");
      string stopColor2 = GetStopStyle(Color2);
      if (stopColor2 != null) stop2.SetAttribute("style", stopColor2);
      svgLinearGradient.AppendChild(stop2);

      #endregion

      return svgLinearGradient;
    }

    #endregion

    #region 私有方法

    /// <summary>
    /// 返回线性渐变色样式
    /// </summary>
    private string GetStopStyle(System.Drawing.Color color)
    {
      // An Empty colour yields no style, so the stop carries only its offset.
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
      // A 255 divides to exactly 1, so a fully opaque colour omits stop-opacity.
      if (opacity != 1)
      {
        style.Append("stop-opacity:");
        style.Append(SVGDocument.WriteNumber(opacity));
        style.Append(";");
      }

      return style.ToString();
    }
    /// <summary>
    /// 设置渐变色的角度
    /// </summary>
    /// <param name="svgLinearGradient">渐变色</param>
    /// <param name="angle">角度</param>
    private string SetAngle(System.Xml.XmlElement svgLinearGradient, float angle)
    {
      // The vector is worked out in a 100 by 100 box so the results can be written as percentages
      // of the gradient's bounding area.
      System.Drawing.RectangleF bounds = new System.Drawing.RectangleF(0, 0, 100, 100);
      double r = System.Math.Sqrt(System.Math.Pow(bounds.Width, 2) + System.Math.Pow(bounds.Height, 2));
      // Half the diagonal, about 70.71, is the distance from the centre to each end of the
      // gradient line; at 45 degrees x and y both come to 50, so the line runs from 0,0 to
      // 100,100.
      double r2 = r / 2;
      double yd = System.Math.Sin(angle * System.Math.PI / 180);
      double xd = System.Math.Cos(angle * System.Math.PI / 180);
      double y = r2 * yd;
      double x = r2 * xd;

      #region 简单角度直接设置

      // Only the exact values 0, 90, 180 and 270 are snapped, because with the half-diagonal the
      // ends would fall outside the box: at 90 the ends become 50,0 and 50,100 instead of about
      // 50,-20.71 and 50,120.71.
      if (angle == 90.0f || angle == 270.0f)
      {
        double tempY = bounds.Height / 2;
        double sign = System.Math.Sign(y);
        y = sign * tempY;
        x = 0;
      }
      if (angle == 0.0f || angle == 180.0f)
      {
        double tempX = bounds.Width / 2;
        double sign = System.Math.Sign(x);
        x = sign * tempX;
        y = 0;
      }

      #endregion

      System.Drawing.PointF center = new System.Drawing.PointF(50, 50);
      // Rounded to four decimals; for 30 degrees this gives x1 -11.2372, y1 14.6447, x2 111.2372,
      // y2 85.3553, so ends can lie outside 0 to 100%.
      float x1 = (float)System.Math.Round(center.X - x, 4);
      float y1 = (float)System.Math.Round(center.Y - y, 4);
      float x2 = (float)System.Math.Round(center.X + x, 4);
      float y2 = (float)System.Math.Round(center.Y + y, 4);

      svgLinearGradient.SetAttribute("x1", SVGDocument.WriteNumber(x1) + "%");
      svgLinearGradient.SetAttribute("y1", SVGDocument.WriteNumber(y1) + "%");
      svgLinearGradient.SetAttribute("x2", SVGDocument.WriteNumber(x2) + "%");
      svgLinearGradient.SetAttribute("y2", SVGDocument.WriteNumber(y2) + "%");

      return null;
    }

    #endregion
  }
}
