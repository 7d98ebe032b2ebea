/*
 * Holds a serializable client-side tree of rendered UI nodes and paints, diffs, hit-tests and
 * traces it. Each node carries its geometry relative to its parent, plus colors, font, text, input
 * kind and its child list. Draw runs in two modes: paint mode draws the node, its children and
 * then its border inside a DrawContext.State scope, while invalidate mode compares each node with
 * its Original snapshot and invalidates the regions that changed. CalcChangeInfo pairs a new tree
 * with an old one and sets the change flags that CollectChangeList later reads; CopyTo and
 * IsSameAs define the field set that these snapshots share. Session must be set before a node
 * resolves its image or attaches a user control.
 */
namespace ALBELOR.UI.Client
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Globalization;
  using System.IO;
  using System.Security;
  using System.Text;
  using System.Windows.Forms;

  using ALBELOR.Drawing;
  using GDIMode = ALBELOR.Drawing.GDI.GDIMode;
  using ALBELOR.Sys;
  using ALBELOR.UI.Elements;
  using ALBELOR.UI.Manager;
  using ALBELOR.UI.React;
  using ALBELOR.Imaging;
  using ALBELOR.UI.Controls;

  /// <summary>
  /// One node of the render tree. Its fields are public and are changed directly by callers, and
  /// its IDOMElement and IDraw members are implemented explicitly at the end of the class.
  /// </summary>
  [Serializable] public class RUIElement : ALBELOR.UI.Elements.IDOMElement, ALBELOR.UI.Elements.IDraw
  {
    /// <summary>
    /// Top, Left, Width and Height are in the parent's content coordinates: ClipAndTransform shifts
    /// children by the parent's Left/Top minus its ScrollBase.
    /// </summary>
    public int Top;
    public int Left;
    public int Width;
    public int Height;
    /// <summary>
    /// Not serialized; GetByElement matches this field by reference.
    /// </summary>
    [NonSerialized] public ALBELOR.UI.Elements.Element Element;
    public string UID;
    /// <summary>
    /// Assigned from the shared counter in the constructor; CopyTo writes the source's ID into the
    /// target's OriginalID.
    /// </summary>
    public int ID;
    public int OriginalID;
    public float DpiY;
    VNode IDOMElement.Node => null;
    public object Object;
    public ALBELOR.UI.Elements.Element.Tags Tag;

    /// <summary>
    /// Shared by all instances and incremented under a lock on the type, so IDs stay unique across
    /// threads.
    /// </summary>
    private static int _NextID = 1;

    /// <summary>
    /// Per-thread indentation depth for trace output, used as the count of leading spaces.
    /// </summary>
    [ThreadStatic] public static int TraceLevel = 0;
    /// <summary>
    /// Per-thread buffer that is never created here; it must be assigned before OpenTraceInfo,
    /// WriteTrace or SafeTrace run.
    /// </summary>
    [ThreadStatic] internal static StringBuilder TraceStringBuilder;
    [NonSerialized] public ClientSession Session;
    /// <summary>
    /// Used by Update as the Original of a node that has none. Its Rect is empty and its Children
    /// is null, so any node with children differs from it.
    /// </summary>
    private static RUIElement Dummy = new RUIElement();
    public static object PaintDebugControl = null;

    /// <summary>
    /// When set, ClipAndTransform and GetRelativePoint scale child coordinates by
    /// ScaleChildrenFactor.
    /// </summary>
    public bool ScaleChildren = false;
    public float ScaleChildrenFactor = 1;
    public GDIMode GDIMode = GDIMode.Native;
    public Orientations Orientation = Orientations.Printer;
    public InputKinds InputKind;
    public char PasswordChar;
    public bool MultiLine;
    public ALBELOR.UI.Manager.View.Modes ViewMode;
    public ALBELOR.UI.Elements.Form.WindowStyles WindowStyle;
    /// <summary>
    /// Set by Add. Because it is not serialized, a deserialized tree has no parent links until they
    /// are rebuilt.
    /// </summary>
    [NonSerialized] public RUIElement Parent;
    /// <summary>
    /// SelfChanged and ChildrenChanged are set by CalcChangeInfo and read by CollectChangeList.
    /// </summary>
    [NonSerialized] public bool SelfChanged;
    [NonSerialized] public bool ChildrenChanged;
    public bool NotifyServer = false;
    public bool ClipChildren;
    /// <summary>
    /// Subtracted from the children's offsets, so a larger value shifts the content up or left.
    /// </summary>
    public Point ScrollBase;
    public bool ReadOnly;
    public DragInfo Drag;
    /// <summary>
    /// The rails are subtracted from rectangles: Rect minus MarginRail gives PadRect, and PadRect
    /// minus PadRail gives InsideRect.
    /// </summary>
    public ALBELOR.Drawing.Rail PrintMargin;
    public int Dimension;
    public ALBELOR.Drawing.Rail PadRail;
    public ALBELOR.Drawing.Rail MarginRail;
    public BorderType Border;
    
    /// <summary>
    /// Counts the nodes in the subtree, including this one; a node with two leaf children gives 3.
    /// </summary>
    public int Count
    {
      get
      {
        int c = 1;
        if (Children != null)
        {
          foreach (RUIElement relem in Children)
            c += relem.Count;
        }
        return c;
      }
    }
    /// <summary>
    /// Counts the levels of the subtree: a leaf gives 1, and a node whose deepest child is a leaf
    /// gives 2.
    /// </summary>
    public int Depth
    {
      get
      {
        int d = 1;
        if (Children != null)
        {
          foreach (RUIElement relem in Children)
          {
            int d2 = relem.Depth+1;
            if (d2 > d) 
              d = d2;
          }
        }
        return d;
      }
    }

    public bool WantsMouseMove;

    public string DebugInfo;
    /// <summary>
    /// Set during painting to the device-space PadRect. It stays empty until the node is drawn,
    /// which affects GetScreenElement and Refresh.
    /// </summary>
    [NonSerialized] public Rectangle ScreenRect;
    public string Text;
    public string Source;
    [NonSerialized] private ALBELOR.Imaging.Image _Image;
    public string FontFamily = null;
    public string FontStyle = null;
    public string FontSize = null;
    public Color BorderColorTop;
    public Color BorderColorLeft;
    public Color BorderColorRight;
    public Color BorderColorBottom;
    public Color Foreground;
    public Color Background = Color.Transparent;
    public Color Background2;
    /// <summary>
    /// The value int.MinValue is treated as an angle of 0 in DrawBackground.
    /// </summary>
    public int GradientAngle;
    /// <summary>
    /// Null until the first Add; every traversal here checks for null.
    /// </summary>
    public RUIElementList Children = null;
    public HorizontalAlign HorizontalAlignment;
    public VerticalAlign VerticalAlignment;
    public Rounding Rounding;

    private const string StateTextActive = "1";
    private const string StateTextInactive = "0";

    /// <summary>
    /// Every instance takes a new ID, including the temporary copies made by SaveOriginal and
    /// OnlyScrollbaseChanged.
    /// </summary>
    public RUIElement()
    {
      lock (typeof(RUIElement)) this.ID = _NextID++;
    }

    /// <summary>
    /// Recursively prefixes the parent chain's IDs; a root with ID 1 and a child with ID 5 gives
    /// "1.5".
    /// </summary>
    public string IDPath
    {
      get
      {
        string id = this.ID.ToString();
        if (this.Parent != null)
          id = this.Parent.IDPath + "." + id;
        return id;
      }
    }

    /// <summary>
    /// Tag name used in the trace XML: "Node" for elements with no input kind, otherwise the
    /// InputKind name.
    /// </summary>
    private string TraceName
    {
      get
      {
        if (this.InputKind == InputKinds.Empty)
          return "Node";
        else
          return this.InputKind.ToString();
      }
    }

    /// <summary>
    /// A null value omits the attribute entirely instead of writing an empty one.
    /// </summary>
    private static void TraceAppendAttribute(string name, string val)
    {
      if (val == null) return;
      TraceStringBuilder.Append(" ");
      TraceStringBuilder.Append(name);
      TraceStringBuilder.Append("=\"");
      TraceStringBuilder.Append(val);
      TraceStringBuilder.Append("\"");
    }

    /// <summary>
    /// Writes the current thread's trace buffer to a file in the working directory, named with the
    /// time down to ten-thousandths of a second. The buffer is not cleared afterwards.
    /// </summary>
    internal static void SafeTrace()
    {
      string path = "ruitrace."+DateTime.Now.ToString("yyMMddHHmmssffff")+".xml";
      StreamWriter w = new StreamWriter( path, false);
      w.Write(TraceStringBuilder.ToString());
      w.Close();
    }

    private void TraceIndent()
    {
      TraceLevel++;
    }

    private void TraceUnindent()
    {
      TraceLevel--;
    }

    /// <summary>
    /// Writes one indented line. With close and no text it emits "&lt;Tag .../&gt;"; with close and
    /// text it emits "&lt;Tag ...&gt;text&lt;/Tag&gt;"; without close it leaves the tag open for
    /// CloseTraceInfo. The text is XML-escaped.
    /// </summary>
    public void OpenTraceInfo(bool close)
    {
      TraceStringBuilder.Append(' ', TraceLevel);
      TraceStringBuilder.Append("<");
      TraceStringBuilder.Append(TraceName);
      TraceAppendAttribute("rect", this.Rect.ToString());
      bool notext = string.IsNullOrEmpty(this.Text);
      TraceAppendAttribute("color", this.Foreground.ToString() + " " + this.Background.ToString());
      TraceAppendAttribute("source", this.Source);
      if (!notext)
        TraceAppendAttribute("font", this.FontFamily+" "+this.FontSize+ " " + this.FontStyle);
      if (close & notext) TraceStringBuilder.Append("/");
      TraceStringBuilder.Append(">");
      if (!notext)
      {
        TraceStringBuilder.Append(SecurityElement.Escape(this.Text));
        if (close)
        {
          TraceStringBuilder.Append("</");
          TraceStringBuilder.Append(TraceName);
          TraceStringBuilder.Append(">");
        }
      }
      TraceStringBuilder.Append(Environment.NewLine );
    }

    public void CloseTraceInfo()
    {
      TraceStringBuilder.Append(' ', TraceLevel);
      TraceStringBuilder.Append("</");
      TraceStringBuilder.Append(TraceName);
      TraceStringBuilder.Append(">");
      TraceStringBuilder.Append(Environment.NewLine);
    }

    /// <summary>
    /// Writes the trace depth-first: leaves become self-contained tags, and inner nodes open,
    /// recurse one level deeper and then close.
    /// </summary>
    internal void WriteTrace()
    {
      if (this.Children == null || this.Children.Count == 0)
      {
        OpenTraceInfo(true);
        return;
      }
      else
      {
        OpenTraceInfo(false);
        this.TraceIndent();
        foreach (RUIElement relem in this.Children)
          relem.WriteTrace();
        this.TraceUnindent();
        CloseTraceInfo();
      }
    }

    /// <summary>
    /// These rectangles are recomputed from the fields on each call, so they always match the
    /// current geometry and rails.
    /// </summary>
    public Rectangle InsideRect { get { return PadRect - PadRail; } }
    public Rectangle PadRect { get { return Rect - MarginRail; } }
    public Rectangle Rect { get { return new Rectangle(Left, Top, Width, Height); } }
    public Rectangle ControlRect { get { return this.Rect; } }

    /// <summary>
    /// Loaded lazily from the session's image cache with a double-checked lock on this node.
    /// Session must be non-null.
    /// </summary>
    private ALBELOR.Imaging.Image Image
    {
      get
      {
        if (this._Image==null)
          lock(this) if (this._Image==null)this._Image = Session.ImageCache[this];
        return this._Image;
      }
    }

    /// <summary>
    /// Processes the children first, inside a saved state with this node's clip and transform, so
    /// the DrawContext maps their coordinates correctly. Then, if Object is an IUserControl, it
    /// activates it, sizes it to the device-space PadRect, parents it if needed and shows it.
    /// </summary>
    public void UpdateUserControl(DrawContext dc)
    {
      if (this.Children != null && this.Children.Count!=0)
      {
        using (new ALBELOR.Drawing.DrawContext.State(dc))
        {
          this.ClipAndTransform(dc,true);
          foreach (RUIElement relem in Children)
            relem.UpdateUserControl(dc);
        }
      }
      if (this.Object == null)
        return;
      IUserControl ctl = this.Object as IUserControl;
      if (ctl == null)
        return;
      ctl.Active = true;
      this.ScreenRect = dc.TransformRect(this.PadRect);
      if (ctl.Rectangle != this.ScreenRect)
      {
        Debug.WriteLine("update user control " + ctl.GetType() + "#" + ctl.GetHashCode() + " with rect " + this.ScreenRect + " from " + ctl.Rectangle);
        ctl.Rectangle = this.ScreenRect;
      }

      if (ctl.Parent == null)
      {
        ClientSession s = this.Session;
        Debug.Assert(s != null);
        // The session's AppWindow is preferred as the container, with RootFrame as the fallback.
        IClientControlContainer parent = s.AppWindow; 
        if (parent == null) parent = s.RootFrame;
        ctl.Parent = parent;
      }
      // Checked again after Parent is assigned, so the control ends at ScreenRect once it is
      // attached.
      if (ctl.Rectangle != ScreenRect)
        ctl.Rectangle = ScreenRect;
      ctl.Visible = true;
    }
    
    /// <summary>
    /// In invalidate mode it descends into the children only when Update reports this node
    /// unchanged; a changed node has already marked its whole subtree. In paint mode it skips an
    /// empty or fully clipped PadRect, records ScreenRect, and either delegates to IUserDraw or
    /// paints itself, then its children, then the border on top. The finally block restores the GDI
    /// mode, including on early returns.
    /// </summary>
    public void Draw(DrawContext dc)
    {
      GDIMode oldmode = dc.GDIMode;
      try
      {
        if (dc.DrawMode == DrawContext.Modes.Invalidate)
        {
          if (!Update(dc))
            this.DrawChildren(dc);
        }
        else
        {
          // Switches to GDI+ only for nodes that ask for it; native nodes inherit whatever mode is
          // current.
          if ((this.GDIMode == GDIMode.Plus) && (oldmode != this.GDIMode))
            dc.SetGDIMode(GDIMode.Plus);
          Rectangle drect = this.PadRect;
          if (drect.IsEmpty)
            return;
          if (!dc.RectInClip(drect))
          {
            return;
          }
          this.ScreenRect = dc.TransformRect(drect);
          if (this.Object is IUserDraw)
          {
            ((IUserDraw)this.Object).Draw(dc, this.Rect);
          }
          else
          {
            this.DrawSelf(dc);
            this.DrawChildren(dc);
            if (this.Border != 0 && this.Border != ALBELOR.UI.Elements.BorderType.None)
            {
              ALBELOR.UI.Elements.BorderPainter.Draw(dc,this.Border,drect.Left,drect.Top,drect.Right,drect.Bottom,this.BorderColorLeft,this.BorderColorTop,this.BorderColorRight,this.BorderColorBottom,this.Rounding);
            }
          }
        }
      }
      finally
      {
        dc.SetGDIMode(oldmode);
      }
    }

    /// <summary>
    /// Pre-order search that includes this node and stops at the first match.
    /// </summary>
    private bool FindChildRecursive(Predicate<RUIElement> condition)
    {
      if (condition(this)) return true;
      if (Children != null)
      {
        foreach (RUIElement relem in Children)
          if (relem.FindChildRecursive(condition))
            return true;
      }
      return false;
    }

    [NonSerialized] public RUIElement Original;

    /// <summary>
    /// A node with no snapshot is compared against Dummy, and a node whose Original is itself was
    /// already handled this pass, so it returns false. A changed Rect or a different Children list
    /// invalidates both the old and new areas so the vacated area repaints; other property changes
    /// invalidate only the current area. After invalidating, DeepTouch marks the whole subtree and
    /// the method returns true.
    /// </summary>
    private bool Update(DrawContext dc)
    {
      if (this.Original == null)
        this.Original = RUIElement.Dummy;
      if (this.Original == this) return false;
      else
      {
        if (Original.Rect != this.Rect || !object.ReferenceEquals(Original.Children , this.Children))
        {
          Original.Invalidate(dc);
          Invalidate(dc);
        }
        else if (!this.IsSameAs(Original))
        {
          Invalidate(dc);
        }
        else
          return false;
          
        DeepTouch();
        return true;
      }
    }
    /// <summary>
    /// True when only ScrollBase differs. It copies Original into a fresh element, applies the new
    /// ScrollBase and compares the result with this node.
    /// </summary>
    private bool OnlyScrollbaseChanged 
    {
      get
      {
        if (this.Original == null) return false;
        if (this.Original.ScrollBase == this.ScrollBase)
          return false;
        RUIElement r = new RUIElement();
        Original.CopyTo(r);
        r.ScrollBase = this.ScrollBase;
        return this.IsSameAs(r);
      }
    }

    /// <summary>
    /// Sets Original to self across the subtree, so later Update calls in the same pass return
    /// false immediately.
    /// </summary>
    private void DeepTouch()
    {
      this.Original = this;
      if (Children != null)
      {
        foreach (RUIElement child in Children)
          child.DeepTouch();
      }
    }

    /// <summary>
    /// The delta is old minus new: a ScrollBase going from (0,100) to (0,140) gives (0,-40), moving
    /// the visible content up 40 pixels within the device-space PadRect. Only WinForms controls are
    /// scrolled.
    /// </summary>
    private void Scroll(DrawContext dc)
    {
      Control c = dc.Object as Control;
      if (c == null) return;
      Point delta = new Point(Original.ScrollBase.X - this.ScrollBase.X, Original.ScrollBase.Y - this.ScrollBase.Y);
      Rectangle cliprect = this.PadRect;
      Rectangle sr = dc.TransformRectCeiling(cliprect);
      ScrollControl(c, delta, sr);
    }

    private const uint SW_SMOOTHSCROLL = 16;
    private const uint SCROLLFLAGS = 7;

    /// <summary>
    /// Scrolls the whole window of the control by dx and dy through ScrollWindowEx. Reading Handle
    /// creates the window handle if it does not exist yet, and the result is ignored.
    /// </summary>
    public static void ScrollControl(Control ctl, int dx, int dy)
    {
      IntPtr hwnd = ctl.Handle;
      int result = WinApi.ScrollWindowEx(
        hwnd, // handle to window to scroll
        dx, // amount of horizontal scrolling
        dy, // amount of vertical scrolling
        0, // address of structure for scroll rectangle
        0, // address of structure for clipping rectangle
        0, // handle of update region
        0, // address of structure for update rectangle
        SCROLLFLAGS   // scrolling flags   
        );
    }

    /// <summary>
    /// Same as the other overload, but scrolling is limited to cliprect after it is converted to
    /// the Win32 RECT layout.
    /// </summary>
    public static void ScrollControl(Control control, Point delta, Rectangle cliprect)
    {
      var r = (WinApi.RECT)cliprect;
      WinApi.ScrollWindowEx(
        control.Handle,// handle to window to scroll
        delta.X, // amount of horizontal scrolling
        delta.Y,
        0, // address of structure for scroll rectangle
        ref r, // address of structure for clipping rectangle
        IntPtr.Zero, // handle of update region
        0, // address of structure for update rectangle
        3u   // scrolling flags   
        );
    }

    /// <summary>
    /// Skips empty rectangles, targets that are not IClientControl, and nodes hosting user
    /// controls, which paint themselves. It narrows the clip to Rect, rounds it outward with
    /// Ceiling, invalidates that area and restores the previous clip.
    /// </summary>
    private void Invalidate(DrawContext dc)
    {
      Rectangle drect = this.Rect;
      if (drect.IsEmpty)
        return;
      IClientControl c = dc.Object as IClientControl;
      if (c == null)
        return;
      if (this.Object is IUserControl)
        return;
      RectangleF oldclip = dc.ClipRect;
      dc.IntersectClip(drect);
      Rectangle clip = Rectangle.Ceiling(dc.ClipRect);
      c.Invalidate(clip);
      dc.ClipRect = oldclip;
    }
    /// <summary>
    /// An image node draws only its image into InsideRect, with no background; when lazy loading is
    /// off, the image is requested from the cache first. Other nodes fill the background on PadRect
    /// and then draw content according to InputKind.
    /// </summary>
    private void DrawSelf(DrawContext dc)
    {
      if (Source!=null)
      {        
        if (!dc.LazyImageLoading) 
        {
          Session.ImageCache.GetImage(this, false);
        }
        dc.DrawImage(this.Image, this.InsideRect);
      }
      else
      {

        DrawBackground(dc,PadRect);

        switch (InputKind)
        {
          case InputKinds.Toggle:         ElementPainter.DrawToggle   (dc, InsideRect, BoolVal, Foreground, Background); break;
          case InputKinds.Switch:         ElementPainter.DrawSwitch   (dc, InsideRect, BoolVal, Foreground, Background); break;
          case InputKinds.Check:
          // Check and Radio share one painter, and their state comes from ButtonState, which is
          // derived from Text.
          case InputKinds.Radio:          ElementPainter.DrawCheck    (dc, Dimension, PadRect, ButtonState);             break;
          case InputKinds.Drop:
          case InputKinds.UserDrop:       DrawText(dc); if (HasDropBox) DrawDropBox(dc);                                 break;
          // Buttons are always painted inactive, and their Text is not drawn here.
          case InputKinds.Button:         ElementPainter.DrawButton   (dc, PadRect, ALBELOR.UI.Elements.ButtonState.Inactive); break;
          default:                        DrawText(dc); break;
        }
      }
    }

    /// <summary>
    /// Case-insensitive match on "true"; null or any other text gives false.
    /// </summary>
    public bool BoolVal { get { return string.Compare(Text, "true", true) == 0; } }

    /// <summary>
    /// Null or "?" gives Unknown; "0", "" or "false" in any case gives Inactive; anything else,
    /// such as "1" or "yes", gives Active.
    /// </summary>
    public ALBELOR.UI.Elements.ButtonState ButtonState
    {
      get
      {
        if (Text == null) return ALBELOR.UI.Elements.ButtonState.Unknown;
        string s = Text.ToLower();
        if (s == "?" || s == null) return ALBELOR.UI.Elements.ButtonState.Unknown;
        if (s == "0" || string.Empty == s || s == "false") return ALBELOR.UI.Elements.ButtonState.Inactive;
        return ALBELOR.UI.Elements.ButtonState.Active;
      }
    }

    /// <summary>
    /// DropBoxRect is relative to this node, so Left and Top are added back before transforming to
    /// device space and painting directly on the Graphics.
    /// </summary>
    private void DrawDropBox(DrawContext dc)
    {
      Rectangle r = DropBoxRect;
      if (r.Width <= 0 || r.Height <= 0) return;
      r.X += this.Left;
      r.Y += this.Top;
      r = dc.TransformRect(r);
      ALBELOR.UI.Controls.ElementPainter.DrawDropBox(dc.Graphics, r, false);   
    }

    private int DropBoxWidth { get { return ClientSystemInformation.VerticalScrollBarWidth; } }

    /// <summary>
    /// A right-aligned strip of PadRect as wide as the system vertical scrollbar, half that for
    /// UserDrop, with X and Y relative to this node. With Left 10, PadRect spanning x 10 to 110 and
    /// a width of 17, X is 110-17-10 = 83.
    /// </summary>
    public Rectangle DropBoxRect
    {
      get
      {
        int width = this.DropBoxWidth;
        if (InputKind == InputKinds.UserDrop) width /= 2;
        Rectangle padrect = PadRect;
        padrect.X = padrect.Right- width - Left;
        padrect.Width = width;
        padrect.Y -= Top;
        return padrect;
      }
    }

    /// <summary>
    /// Returns one PasswordChar per character of Text, so "abc" with '*' gives "***"; a null Text
    /// gives an empty string.
    /// </summary>
    private string GetPasswordText()
    {
      if (Text == null) return string.Empty;
      return string.Empty.PadRight(Text.Length, PasswordChar);
    }

    /// <summary>
    /// Does nothing for an empty or transparent Background or a zero-sized rectangle. A set
    /// Background2 that differs from Background produces a gradient; a non-empty Rounding fills a
    /// cached rounded path instead of a rectangle.
    /// </summary>
    private void DrawBackground(DrawContext dc, Rectangle rect)
    {
      Color c = this.Background;
      if (c.IsEmpty || c == Color.Transparent)
        return;
      Color c2 = this.Background2;
      bool grad = (c != c2) && (c2 != Color.Empty);
      int w = rect.Width;
      int h = rect.Height;
      int x = rect.X;
      int Y = rect.Y;
      if (h == 0 || w == 0) return;
      System.Drawing.Drawing2D.GraphicsPath path = null;
      if (!this.Rounding.IsEmpty)
      {
        path = GDICache.GetGraphicsPath(rect, this.Rounding);
      }

      if (grad)
      {
        float r = GradientAngle == int.MinValue ? 0 : GradientAngle;
        if (path != null)
          dc.FillPath(c, c2, r, path);
        else
          dc.FillRectangle(c, c2, r, x, Y, w, h);
      }
      else
      {
        Brush b = GDICache.GetBrush(c);
        if (path!=null)
          dc.FillPath(b, path);
        else
          dc.FillRectangle(b, x, Y, w, h);
      }
    }

    /// <summary>
    /// The State scope restores the clip and transform once the children are drawn, so the siblings
    /// drawn afterwards are unaffected.
    /// </summary>
    internal void DrawChildren(DrawContext dc)
    {
      if (this.Children == null || this.Children.Count == 0)
        return;
      using (new ALBELOR.Drawing.DrawContext.State(dc))
      {
        this.ClipAndTransform(dc,true);
        foreach (RUIElement relem in Children)
          relem.Draw(dc);
      }
    }

    /// <summary>
    /// The clip is applied in the parent's coordinates, before the translation. Children are then
    /// offset from Rect's origin, not from InsideRect's; with Left 20 and ScrollBase.X 5, a child
    /// at x 0 lands at 15. Scaling comes after the translation, so it affects child coordinates but
    /// not this offset.
    /// </summary>
    internal void ClipAndTransform(DrawContext dc,bool doclip)
    {
      if (doclip && this.ClipChildren)
      {
        Rectangle r = InsideRect;
        dc.IntersectClip(r);
      }
      dc.TranslateTransform(Left - ScrollBase.X, Top - ScrollBase.Y);
      if (this.ScaleChildren)
        dc.ScaleTransform(this.ScaleChildrenFactor, ScaleChildrenFactor);
    }

    /// <summary>
    /// Adds up Left/Top minus each parent's ScrollBase, without applying ScaleChildren. A root at
    /// (10,10) with scroll (0,5) puts a child at (3,4) at (13,9).
    /// </summary>
    public Point EffectiveLocation
    {
      get
      {
        if (Parent == null) return new Point(Left, Top);
        Point p = Parent.EffectiveLocation;
        Point s = Parent.ScrollBase;
        return new Point(p.X + Left - s.X, p.Y + Top - s.Y);

      }
    }

    /// <summary>
    /// Creates the list on first use and links the child back to this node.
    /// </summary>
    public void Add(RUIElement elem)
    {
      if (this.Children == null)
        this.Children = new RUIElementList();
      this.Children.Add(elem);
      elem.Parent = this;
    }

    public override string ToString()
    {
      return ID + "/" + OriginalID + " " + Rect.ToString() + " " + Path + " " + Tools.NullEmpty(Text) + " " + ScreenRect.ToString() + " " + Tools.NullEmpty(Source) + " " + Tools.NullEmpty(UID) ;
    }

    public int ChildrenCount { get { return Children == null ? 0 : Children.Count; } }

    /// <summary>
    /// Expects both trees to have the same shape. It clears the old node's own Original so
    /// snapshots do not chain. A differing child count sets ChildrenChanged and stops; otherwise
    /// children are paired by index, last to first. ChildrenChanged is only ever set to true here,
    /// never reset.
    /// </summary>
    public void CalcChangeInfo(RUIElement original)
    {
      original.Original = null;
      this.Original = original;
      this.SelfChanged = !IsSameAs(original);
      int c = ChildrenCount;
      if (c != original.ChildrenCount)
      {
        this.ChildrenChanged = true;
      }
      else if (c > 0)
      {
        int i = this.Children.Count;
        while (--i >= 0)
        {
          RUIElement child = this.Children[i];
          RUIElement childoriginal = original.Children[i];
          child.CalcChangeInfo(childoriginal);
        }
      }
    }

    /// <summary>
    /// Splits on '*' and skips the first segment, which is the root's empty path; an empty segment
    /// means index 0, mirroring Path. So "**2" walks to child 0 and then to its child 2. An
    /// out-of-range index leaves the current node and goes on to the next segment, a node without
    /// children stops the walk, and a non-numeric segment throws. It returns the deepest node
    /// reached.
    /// </summary>
    public RUIElement ElementByPath(string path)
    {
      if (path == null) return null;
      RUIElement r = this;
      string[] s = path.Split(PathSeparator);
      for (int i = 1; i < s.Length; i++)
      {
        string d = s[i];
        int index = d == string.Empty ? 0 : int.Parse(d);
        RUIElementList l = r.Children;
        if (l != null && index >= 0 && index < l.Count)
          r = l[index];
        if ( r == null || l == null)
        {
          Debug.WriteLine ("cannot find RUIElement for path "+path+" at index "+i);
          break;
        }
      }
      return r;
    }

    public const char PathSeparator = '*';
    [NonSerialized] private string _Path;
    [NonSerialized] private Font _Font;

    /// <summary>
    /// Cached after the first computation, and not refreshed if the tree is reordered later. The
    /// root is "", index 0 adds only '*', and other indices add '*' plus the number, so child 0's
    /// child 1 is "**1".
    /// </summary>
    public string Path
    {
      get
      {
        if (this._Path != null) return this._Path;
        if (this.Parent==null) return string.Empty;
        string path = this.Parent.Path + PathSeparator;
        int idx = this.Parent.Children.IndexOf(this);
        if (idx>0) path += idx.ToString();
        this._Path = path;
        return path;
      }
    }

    /// <summary>
    /// Pre-order walk that adds a node flagged as changed itself or in its children. A node with
    /// ChildrenChanged is reported as a whole, so its subtree is not visited.
    /// </summary>
    public void CollectChangeList(RUIElementList list)
    {
      if (this.SelfChanged || this.ChildrenChanged)
        list.Add(this);
      if (!this.ChildrenChanged)
      {
        if (this.Children != null)
        {
          foreach (RUIElement child in Children)
            child.CollectChangeList(list);
        }
      }
    }

    /// <summary>
    /// Matches by reference; once a node matches, its descendants are not searched.
    /// </summary>
    internal void GetByElement(ALBELOR.UI.Elements.Element element, RUIElementList results)
    {
      if (this.Element == element)
        results.Add(this);
      else if (this.Children!=null)
      {
        foreach (RUIElement child in Children)
          child.GetByElement(element,results);
      }
    }

    /// <summary>
    /// Copies the compared properties, but not ID, Children, Parent, Session, Original or
    /// ScreenRect. The image and Object references are shared rather than cloned, and the target's
    /// OriginalID records this node's ID.
    /// </summary>
    public void CopyTo(RUIElement relem)
    {
      relem.OriginalID = this.ID;
      relem.UID = this.UID;
      relem.Background = this.Background;
      relem.Background2 = this.Background2;
      relem.Border = this.Border;
      relem.BorderColorBottom = this.BorderColorBottom;
      relem.BorderColorLeft = this.BorderColorLeft;
      relem.BorderColorTop = this.BorderColorTop;
      relem.BorderColorRight = this.BorderColorRight;
      relem.ClipChildren = this.ClipChildren;
      relem.DebugInfo = this.DebugInfo;
      relem.Dimension = this.Dimension;
      relem.Drag = this.Drag;
      relem.DpiY = this.DpiY;
      relem.Element = this.Element;
      relem.FontFamily = this.FontFamily;
      relem.FontSize = this.FontSize;
      relem.FontStyle = this.FontStyle;
      relem.Foreground = this.Foreground;
      relem.GradientAngle = this.GradientAngle;
      relem.Height = this.Height;
      relem.HorizontalAlignment = this.HorizontalAlignment;
      relem._Image = this._Image;
      relem.InputKind = this.InputKind;
      relem.Left = this.Left;
      relem.MarginRail = this.MarginRail;
      relem.MultiLine = this.MultiLine;
      relem.NotifyServer = this.NotifyServer;
      relem.Object = this.Object;
      relem.Orientation = this.Orientation;
      relem.PadRail = this.PadRail;
      relem.PrintMargin = this.PrintMargin;
      relem.ReadOnly = this.ReadOnly;
      relem.Rounding = this.Rounding;
      relem.Source = this.Source;
      relem.ScaleChildren = this.ScaleChildren;
      relem.ScaleChildrenFactor = this.ScaleChildrenFactor;
      relem.ScrollBase = this.ScrollBase;
      relem.Tag = this.Tag;
      relem.Text = this.Text;
      relem.Top = this.Top;
      relem.VerticalAlignment = this.VerticalAlignment;
      relem.ViewMode = this.ViewMode;
      relem.Width = this.Width;
      relem.WindowStyle = this.WindowStyle;
      relem.WantsMouseMove = this.WantsMouseMove;
    }

    /// <summary>
    /// Compares a fixed field list; Children, Element, DebugInfo, NotifyServer, WantsMouseMove and
    /// the cached image are not part of it. Object is compared by reference.
    /// </summary>
    public bool IsSameAs(RUIElement relem)
    {
      if (relem == this)
        return true;
      if (relem == null)
        return false;
      return   relem.Background == this.Background
            && relem.Background2 == this.Background2
            && relem.Border == this.Border
            && relem.BorderColorBottom == this.BorderColorBottom
            && relem.BorderColorLeft == this.BorderColorLeft
            && relem.BorderColorTop == this.BorderColorTop
            && relem.BorderColorRight == this.BorderColorRight
            && relem.ClipChildren == this.ClipChildren
            && relem.Dimension == this.Dimension
            && relem.Drag == this.Drag
            && relem.DpiY == this.DpiY
            && relem.FontFamily == this.FontFamily
            && relem.FontSize == this.FontSize
            && relem.FontStyle == this.FontStyle
            && relem.Foreground == this.Foreground
            && relem.GradientAngle == this.GradientAngle
            && relem.GDIMode == this.GDIMode
            && relem.Height == this.Height
            && relem.HorizontalAlignment == this.HorizontalAlignment
            && relem.InputKind == this.InputKind
            && relem.Left == this.Left
            && relem.MarginRail == this.MarginRail
            && relem.MultiLine == this.MultiLine
            && relem.Object == this.Object
            && relem.Orientation == this.Orientation
            && relem.PadRail == this.PadRail
            && relem.PrintMargin == this.PrintMargin
            && relem.ReadOnly == this.ReadOnly
            && relem.Rounding == this.Rounding
            && relem.ScaleChildren == this.ScaleChildren
            && relem.ScaleChildrenFactor == this.ScaleChildrenFactor
            && relem.ScrollBase == this.ScrollBase
            && relem.Source == this.Source
            && relem.Tag == this.Tag
            && relem.UID == this.UID
            && relem.Text == this.Text
            && relem.Top == this.Top
            && relem.VerticalAlignment == this.VerticalAlignment
            && relem.ViewMode == this.ViewMode
            && relem.WindowStyle == this.WindowStyle
            && relem.Width == this.Width;
    }

    /// <summary>
    /// Maps a point given in elem's coordinates into origin's coordinate space.
    /// </summary>
    public static Point GetRelativePoint(RUIElement origin, RUIElement elem)
    {
      Point r = Point.Empty;
      return GetRelativePoint(origin, elem, r);
    }

    /// <summary>
    /// Walks up from elem: each step scales by the parent's factor, then adds elem's offset minus
    /// the parent's ScrollBase. A point (5,5) in an element at Left 10, Top 0 under a parent with
    /// factor 2 becomes (20,10). If origin is not an ancestor, it logs and returns the point
    /// relative to the root.
    /// </summary>
    public static Point GetRelativePoint(RUIElement origin, RUIElement elem, Point point)
    {
      RUIElement parent;
      while (origin != elem && elem != null)
      {
        parent = elem.Parent;
        if (parent == null)
        {
          Debug.WriteLine("element is a child that doesnt belong to a parent!");
          return point;
        }
        if (parent.ScaleChildren)
        {
          point.X = (int)(point.X * parent.ScaleChildrenFactor);
          point.Y = (int)(point.Y * parent.ScaleChildrenFactor);
        }
        Point s = parent.ScrollBase;
        point.Offset(elem.Left - s.X, elem.Top - s.Y);
        elem = parent;
      }
      return point;
    }

    public void DrawText(DrawContext dc)
    {
      DrawText(this.Text, dc);
    }

    public void DrawText(string text, DrawContext dc)
    {
      DrawText(text, dc, InsideRect);
    }

    public void DrawText(DrawContext dc, Rectangle rect)
    {
      DrawText(this.Text, dc, rect);
    }

    /// <summary>
    /// With a differing Background2, the text background is transparent so the gradient shows
    /// through. FontDPI is taken from the Graphics unless IgnoreFontDpi is set; a value of 0 falls
    /// back to DpiY, and any change drops the cached Font.
    /// </summary>
    public void DrawText(string text, DrawContext dc, Rectangle rect)
    {
      if (text == null) return;
      Color b = Background;
      if (Background2 != Color.Empty)
      {
        if (Background != Background2)
          b = Color.Transparent;
      }

      Graphics g = dc.Graphics;
      if (!dc.IgnoreFontDpi && g != null)
        FontDPI = g.DpiY;
      else
        FontDPI = 0;

      ALBELOR.Drawing.GDI.DrawString(dc, text, this.Font, Foreground, b, ref rect, this.MultiLine, false, HorizontalAlignment, VerticalAlignment);
    }

    /// <summary>
    /// Built once from the cache. When FontDPI differs from DpiY, the size is scaled by
    /// DpiY/FontDPI, so FontSize "10" at DpiY 96 and FontDPI 120 becomes 8. In that case FontSize
    /// must parse as an invariant-culture number.
    /// </summary>
    public Font Font
    {
      get
      {
        if (_Font == null)
        {
          string size = this.FontSize;
          if (this.FontDPI != this.DpiY)
          {
            float dsize = float.Parse(size, NumberFormatInfo.InvariantInfo);
            dsize *= (DpiY / FontDPI);
            size = dsize.ToString(NumberFormatInfo.InvariantInfo);
          }
          _Font = GDICache.GetFont(FontFamily, this.FontStyle, size);
        }
        return _Font;
      }
    }

    /// <summary>
    /// The net child offset is r's origin minus ScrollBase: this method translates by r.Left -
    /// Left, and DrawChildren then adds Left - ScrollBase.X.
    /// </summary>
    public void DrawTextAndChildren(DrawContext dc, Rectangle r)
    {
      DrawText(this.Text, dc, r);
      if (this.Children == null || this.Children.Count == 0)
        return;
      using (new DrawContext.State(dc))
      {
        dc.TranslateTransform(r.Left-this.Left, r.Top-this.Top);
        this.DrawChildren(dc);
      }
    }    

    public bool IsDrop { get { return InputKind == InputKinds.Drop; } }
    /// <summary>
    /// A read-only Drop or UserDrop node draws no drop box.
    /// </summary>
    public bool HasDropBox
    {
      get
      {
         if (ReadOnly) return false;
         switch (InputKind)
         {
            case InputKinds.Drop: return true;
            case InputKinds.UserDrop: return true;
            default: return false;
         }
      }
    }
    public bool HandlesKeys
    {
      get
      {
        switch (InputKind)
        {
          case InputKinds.Check  : return true;
          case InputKinds.Drop   : return true;
          case InputKinds.Radio  : return true;
          case InputKinds.UserKey: return true;
        }
        return false;
      }
    }

    /// <summary>
    /// A backing value of 0 means "use DpiY". The setter compares against the effective value, so
    /// assigning DpiY while the backing value is 0 keeps the cached Font.
    /// </summary>
    public float FontDPI 
    {
      get
      {
        if (_FontDPI == 0f) 
          return this.DpiY;
        return _FontDPI;
      }
      set 
      {
        if (FontDPI == value) return;
        _Font = null;
        _FontDPI = value;
      }
    }

    public RUIElement Root
    {
      get
      {
        if (Parent == null) return this;
        return Parent.Root;
      }
    }

    /// <summary>
    /// Relies on the ScreenRect values from the last paint, so undrawn nodes are never hit. Among
    /// overlapping child hits it keeps the smaller area, and on equal area the later child wins;
    /// with no child hit it returns this node.
    /// </summary>
    public RUIElement GetScreenElement(Point point)
    {
      if (!ScreenRect.Contains(point)) return null;
      RUIElement elem = null;
      if (Children != null)
      {
        foreach (RUIElement child in Children)
        {
          RUIElement e = child.GetScreenElement(point);
          if (e!=null && elem!=null)
          {
            if ((e.ScreenRect.Width * e.ScreenRect.Height) > (elem.ScreenRect.Width * elem.ScreenRect.Height))
              e = null;
          }
          if (e != null) elem = e;
        }
      }
      if (elem == null) elem = this;
      return elem;
    }

    [NonSerialized] private float _FontDPI;

    /// <summary>
    /// Posts an invalidate of ScreenRect to the root frame on the UI thread. It is a no-op without
    /// a session or before the first paint, and errors are logged, not thrown.
    /// </summary>
    internal void Refresh()
    {
      ClientSession s = Session;
      if (s == null) return;
      if (this.ScreenRect.IsEmpty) return;
      s.InvokeAsynchronousOnUIThread(
        new Action(() =>
        {
          try 
          {
            var w = s.RootFrame;
            if (w != null) w.Invalidate(this.ScreenRect);
          }
          catch (Exception ex) 
          {
            Debug.WriteLine("error invalidating ruielement on rootframe of session: "+ex.Message);
          }
        })
      , false);
    }

    /// <summary>
    /// Clears Session across the subtree; afterwards Refresh does nothing for these nodes.
    /// </summary>
    internal void Disconnect()
    {
      this.Session = null;
      if (Children != null)
      {
        foreach (RUIElement child in this.Children)
          child.Disconnect();
      }
    }

    /// <summary>
    /// The snapshot shares the same Children list, so Update sees only geometry or property changes
    /// and not a child-list change.
    /// </summary>
    public void SaveOriginal()
    {
      this.Original = new RUIElement();
      CopyTo(this.Original);
      this.Original.Children = Children;
    }

    /// <summary>
    /// Snapshotting first makes the next invalidate pass see a changed Rect and repaint both the
    /// old and new positions.
    /// </summary>
    internal void Move(int dx, int dy)
    {
      SaveOriginal();
      Left += dx;
      Top += dy;
    }

    internal void MoveChildren(int dx, int dy)
    {
      if (Children != null)
      {
        foreach (RUIElement child in Children)
          child.Move(dx, dy);
      }
    }

    /// <summary>
    /// Uses the parent's children 0 and 2 as the panes on either side. Pane 0 grows by dx while
    /// pane 2 shrinks and shifts by dx, so pane 2's far edge stays put: with dx 10, widths go from
    /// 100 and 200 to 110 and 190, and pane 2's Left goes from 120 to 130.
    /// </summary>
    internal void MoveSplitted(int dx, int dy)
    {
      RUIElement left = Parent.Children[0];
      RUIElement right = Parent.Children[2];
      left.SaveOriginal();
      right.SaveOriginal();
      left.Width += dx;
      right.Width -= dx;
      right.Left += dx;
      left.Height += dy;
      right.Height -= dy;
      right.Top += dy;
      Move(dx, dy);
    }

    /// <summary>
    /// Requires Original to be set. It drops the cached Font when any font field differs from the
    /// snapshot.
    /// </summary>
    internal void ResetFontIfChanged()
    {
      if ( this.FontFamily != this.Original.FontFamily 
        || this.FontSize != this.Original.FontSize
        || this.FontStyle != this.Original.FontStyle)
        _Font = null;
    }

    private bool TagRecursive
    {
      get
      {
        if (this.Tag != Element.Tags.None) return true;
        if (this.Children != null)
        {
          foreach (RUIElement child in this.Children)
            if (child.TagRecursive)
              return true;
        }
        return false;
      }
    }
    /// <summary>
    /// A level of 1 prints only this node; each level down adds one generation. With onlytagged,
    /// subtrees without any tag are skipped, and tagged nodes are prefixed with "*".
    /// </summary>
    public void dump(int level, bool onlytagged)
    {
      if (onlytagged && !TagRecursive) return;
      Debug.WriteLine((Tag != Element.Tags.None ? "*" : "") + ID.ToString() + " " + Rect.ToString() + " s:"+this.ScaleChildrenFactor +" " + Background.ToString() + " " + Tools.NullEmpty(Text));
      if (--level>0) 
        if (Children != null)
        {
          Debug.Indent();
          foreach (RUIElement child in Children)
            child.dump(level, onlytagged);
          Debug.Unindent();
        }
    }
    public void dump() { dump(int.MaxValue,false); }

    #region IDOMElement
    Orientations IDraw.Orientation => this.Orientation;
    int IDOMElement.Top { get { return this.Top; } set { this.Top = value; } }
    int IDOMElement.Left { get { return this.Left; } set { this.Left = value; } }
    int IDOMElement.Width { get { return this.Width; } set { this.Width = value; } }
    int IDOMElement.Height { get { return this.Height; } set { this.Height = value; } }
    Element IDOMElement.Element{get { return this.Element; } }
    IDOMElement IDOMElement.this[int index] => this.Children[index];
    IDOMElement IDOMElement.Parent { get { return this.Parent; } }
    /// <summary>
    /// A null Children yields an empty sequence instead of failing.
    /// </summary>
    IEnumerable<IDOMElement> IDOMElement.Children { get { if (this.Children != null) foreach (IDOMElement child in this.Children) yield return child; } }
    #endregion IDOMElement

    #region Utilities
    /// <summary>
    /// Lazy depth-first walk using an explicit stack. Each parent comes before its children, but
    /// siblings come out last-to-first because they are pushed in order.
    /// </summary>
    public IEnumerable<RUIElement> Traverse()
    {
      var stack = new Stack<RUIElement>();
      stack.Push(this);
      while (stack.Count>0)
      {
        var current = stack.Pop();
        yield return current;
        if (current.Children!=null) foreach (RUIElement child in current.Children) stack.Push(child);
      }
    }
    #endregion Utilities
  }
}
