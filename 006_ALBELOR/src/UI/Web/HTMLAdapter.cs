/*
 * Turns a virtual node tree into an HTML element tree for a browser client, and builds the page
 * and script that host that client. A private RootPage type, cached per user agent and language,
 * fills an HTML template with browser-specific head and CSS code, optional head.html and body.html
 * content, and a script tag. A session instance renders through RenderRoot in CreateDOM (or
 * BuildCode) and builds DOM. After that, CollectJSCode and SyncRemote read DOM and diff it against
 * LastDOM to produce JavaScript and update messages for the client. HandleCommand maps incoming
 * commands back onto the DOM version the client saw and converts coordinates using PixelRatio and
 * DisplayOffset.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Net;
using System.Drawing;
using ALBELOR.Sys;
using ALBELOR.UI.Manager;
using static ALBELOR.UI.Manager.JSON;
using static ALBELOR.UI.Web.HTMLAdapter;
using ALBELOR.UI.React;

namespace ALBELOR.UI.Web
{
    public class HTMLAdapter
    {
        /// <summary>
        /// Holds the page variant for one user agent and language pair; instances act both as cache
        /// key and cached value in RootPages.
        /// </summary>
        private class RootPage
        {
            public override int GetHashCode()
            {
                // Null fields hash like empty strings, so null and "" share a hash; Equals still
                // tells them apart, which only costs a collision.
                return (UserAgent??string.Empty).GetHashCode() ^ (LanguageCode??string.Empty).GetHashCode();
            }

            public override bool Equals(Object obj)
            {
                // Objects of other types fall back to reference equality.
                if (!(obj is RootPage other))
                    return base.Equals(obj);
                return UserAgent == other.UserAgent && LanguageCode == other.LanguageCode;
            }
            /// <summary>
            /// Static cache shared by all requests; Lookup fills it with one entry per distinct
            /// user agent and language pair.
            /// </summary>
            static Cache<RootPage,RootPage> RootPages = new Cache<RootPage,RootPage>(null);
            public const string CustomHeadFileName = "head.html";
            public const string CustomBodyFileName = "body.html";
            public const string CustomIndexFileName = "index.html";
            private readonly string UserAgent;
            private readonly string LanguageCode;
            private readonly bool DebugMode;
            public RootPage(string userAgent, string languageCode)
            {
                UserAgent = userAgent;
                LanguageCode = languageCode;
                // Debug mode is read once, at construction; it decides whether head.html and
                // body.html are reread on every page build.
                DebugMode = Manager.Application.IsDebug;
            }
            private static string RawALBELORClientScript;
            /// <summary>
            /// Returns the client script text, or null when no stream is found. With ClientJSPath
            /// unset, the embedded resource is read once and kept; with a path set, the file is
            /// reread on every call, so edits show up without a restart.
            /// </summary>
            public static string GetRawALBELORClientScript()
            {
                if (RawALBELORClientScript != null) return RawALBELORClientScript;
                using (var stream = LoadClientScript())
                {
                    if (stream == null) return null;
                    var rawALBELORClientScript = new StreamReader(stream).ReadToEnd().Compact();
                    // Only cache in release, in debug, we want changes on client js active immediatly
                    if (ClientJSPath == null) RawALBELORClientScript = rawALBELORClientScript;
                    return rawALBELORClientScript;
                }
            }
            private static Stream LoadClientScript()
            {
                // With no file path configured, the script comes from the executing assembly's
                // embedded resources under ClientJSFileName.
                if (ClientJSPath == null)
                    return ALBELOR.Sys.ResManager.GetAssemblyResourceStream(System.Reflection.Assembly.GetExecutingAssembly(), ClientJSFileName);
                // The file is opened read-only and shared for reading; the caller disposes the
                // stream through its using block.
                return new FileStream(ClientJSPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }


            /// <summary>
            /// Concatenates doctype, head template, body start, application body and closing tags,
            /// then swaps each placeholder for its content. ApplicationBodyPlaceholder is replaced
            /// last, so the script tag lands wherever body.html (or the default body) puts it. Head
            /// code from head.html is inserted after the user-agent and CSS placeholders have
            /// already been replaced, so only %APPLICATIONBODY% inside it is still expanded.
            /// </summary>
            public string GetRootPage(string machineId)
            {
                var sb = new StringBuilder();
                sb.Append(html_doctype);
                sb.Append(html_docheader);
                sb.Append(html_body_initclient);
                sb.Append(GetApplicationBodyCode());
                sb.Append(html_bodyhtmlend);
                // Fills the query-string markers in the script URL. For LanguageCode "de" and a
                // null machineId, the src becomes aclclient?app&language=de (or singleapp…) with
                // no machineid part.
                var _embedscript = embedScript
                                .Replace(LanguageArg, LanguageCode == null ? string.Empty : "&language="+WebUtility.UrlEncode(LanguageCode))
                                .Replace(MachineIdArg, machineId == null ? string.Empty : "&machineid="+WebUtility.UrlEncode(machineId))
                                   ;
                return sb.ToString()
                    .Replace(UserAgentHeadCodePlaceholder, GetHeadCodeForUserAgent())
                    .Replace(UserAgentCSSCodePlaceholder, GetCSSCodeForUserAgent())
                    .Replace(DefaultCSSCodePlaceholder, GetDefaultCSSCode())
                    .Replace(ApplicationHeadCodePlaceholder, GetApplicationHeadCode())
                    .Replace(ApplicationBodyPlaceholder, _embedscript)
                    ;
            }
            string _DefaultCSSCode;
            string GetDefaultCSSCode()
            {
                // Computed once per instance; the reset CSS is used here, while the larger
                // html_defaultcss is served through GetInitialEmbeddedCSS.
                return _DefaultCSSCode??(_DefaultCSSCode = html_defaultcss_reset);
            }
            string _ApplicationHeadCode;
            string GetApplicationHeadCode()
            {
                // Cached after the first call; in debug mode it is rebuilt each time, so a changed
                // head.html takes effect at once.
                if (_ApplicationHeadCode == null || DebugMode)
                {
                    // Empty when no head.html exists, so the placeholder simply disappears.
                    _ApplicationHeadCode = string.Empty;
                    var pathHead = Manager.Application.GetExistingCSSFilePath(CustomHeadFileName);
                    if (pathHead != null)
                        _ApplicationHeadCode = File.ReadAllText(pathHead);
                }
                return _ApplicationHeadCode;
            }

            string _ApplicationBodyCode;
            string GetApplicationBodyCode()
            {
                if (_ApplicationBodyCode == null || DebugMode)
                {
                    // Without a body.html, the body is just the placeholder, which GetRootPage
                    // later replaces by the script tag alone.
                    _ApplicationBodyCode = ApplicationBodyPlaceholder;
                    var pathBody = ALBELOR.UI.Manager.Application.GetExistingCSSFilePath(CustomBodyFileName);
                    if (pathBody != null)
                    {
                        _ApplicationBodyCode = File.ReadAllText(pathBody);
                        // A custom body must contain the placeholder; without it the client script
                        // would never be embedded, so a missing placeholder throws.
                        if (_ApplicationBodyCode.IndexOf(ApplicationBodyPlaceholder) < 0)
                            throw new Exception("missing "+ApplicationBodyPlaceholder+" in "+pathBody);
                    }
                }
                return _ApplicationBodyCode;
            }
            string GetHeadCodeForUserAgent()
            {
                // Checks run in a fixed order and the first match wins, so a user agent naming
                // both iPad and Android gets the Apple meta tags.
                if (string.IsNullOrEmpty(UserAgent))
                    return string.Empty;
                // For example, a user agent containing "iPad" gets the
                // apple-mobile-web-app-capable and viewport meta tags.
                if (IsiPhoneOS(UserAgent))
                    return UserAgentSpecificCode.IPhoneOS;
                if (IsAndroid(UserAgent))
                    return UserAgentSpecificCode.Android;
                if (IsInternetExplorer(UserAgent))
                    return UserAgentSpecificCode.IEHead;
                return string.Empty;
            }
            string GetCSSCodeForUserAgent()
            {
                if (string.IsNullOrEmpty(UserAgent))
                    return string.Empty;
                // Apple and Android touch devices share one CSS snippet; Internet Explorer is
                // tested before Gecko, so a Trident agent never receives the Gecko rules.
                if (IsiPhoneOS(UserAgent) || IsAndroid(UserAgent))
                    return UserAgentSpecificCode.TouchDeviceCSS;
                if (IsInternetExplorer(UserAgent))
                    return UserAgentSpecificCode.IECSS;
                if (IsGecko(UserAgent))
                    return UserAgentSpecificCode.GeckoCSS;
                return string.Empty;
            }
            /// <summary>
            /// Builds a probe instance and returns the cached equal one if present; otherwise the
            /// probe itself is stored and returned, so later calls with the same pair share its
            /// cached head and body code.
            /// </summary>
            internal static RootPage Lookup(string userAgent, string languageCode)
            {
                var search = new RootPage(userAgent,languageCode);
                RootPage page;
                if (RootPages.TryGetValue(search, out page))
                    return page;
                RootPages.Add(search,search);
                return search;
            }
        }

        /// <summary>
        /// Static flag shared by all adapters; nothing shown here reads it.
        /// </summary>
        public static bool DebugUID;
        /// <summary>
        /// Incremented each time CreateDOM builds a new root, and sent to the client by SyncRemote;
        /// commands echo it back so HandleCommand can find the matching old DOM.
        /// </summary>
        public int DOMVersion;
        /// <summary>
        /// The rendered virtual tree. SafeRenderIfNecessary renders only while this is null, and
        /// CreateDOM rebuilds only when it differs from LastReconciledNode.
        /// </summary>
        public VNode CurrentNode;
        VNode LastReconciledNode;
        /// <summary>
        /// Produces the root virtual node; a null delegate or a null result yields an empty Div.
        /// </summary>
        public Func<VNode> RenderRoot;
        public HTMLAdapter(Boolean flexBox = true)
        {
            FlexBox = flexBox;
        }

        #region touch conversions
        /// <summary>
        /// Touch set from the last touchstart, or from a later command's TouchStart; touchend
        /// compares it with MoveTouchInfo to detect a plain tap.
        /// </summary>
        TouchInformation StartTouchInfo;
        TouchInformation MoveTouchInfo;

        /// <summary>
        /// Converts every touch position in place from client to server coordinates; DevicePosition
        /// is left untouched.
        /// </summary>
        void ClientToServerForTouchInfo(TouchInformation touchInfo)
        {
            if (touchInfo == null) return;
            foreach (var info in touchInfo)
                info.Position = ClientToServer(info.Position);
        }

        /// <summary>
        /// Euclidean distance truncated to int: (0,0) to (3,4) gives 5.
        /// </summary>
        static int Distance(Point a, Point b)
        {
            int x = b.X - a.X, y = b.Y - a.Y;
            return (int)System.Math.Sqrt(x*x+y*y);
        }
        static Point Center(Point a, Point b)
        {
            // Integer division truncates: (1,0) and (2,0) give (1,0).
            return new Point((a.X+b.X) / 2, (a.Y+b.Y) / 2);
        }
        static Point Diff(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }
        /// <summary>
        /// Uses the first two touches, so the set must hold at least two entries.
        /// </summary>
        static int DevicePinchDistance(TouchInformation touch)
        {
            return Distance(touch[0].DevicePosition, touch[1].DevicePosition);
        }
        static Point DevicePinchCenter(TouchInformation touch)
        {
            return Center(touch[0].DevicePosition, touch[1].DevicePosition);
        }
        static Point PinchCenter(TouchInformation touch)
        {
            return Center(touch[0].Position, touch[1].Position);
        }

        /// <summary>
        /// Needs both touch sets to be non-null; returns 0 when their counts differ.
        /// </summary>
        int TouchCount
        {
            get
            {
                var c1 = MoveTouchInfo.Count;
                var c2 = StartTouchInfo.Count;
                if (c1 != c2) return 0; // Consistency error
                return c1;
            }
        }
        static Point ScalePoint(Point point, float scale)
        {
            // Scales and truncates toward zero: (3,5) at 0.5 gives (1,2).
            return new Point((int)(point.X * scale), (int)(point.Y * scale));
        }

        static Point TransformPoint(Point point, float scale, PointF offset)
        {
            return new Point((int)(point.X * scale + offset.X), (int)(point.Y * scale + offset.Y));
        }

        /// <summary>
        /// Returns false when there is no touch or more than one finger. With exactly one touch,
        /// the mouse position follows it; an empty touch set returns true and leaves MousePos as it
        /// is.
        /// </summary>
        bool SetMouseTouchElement(Command cmd)
        {
            var touch = cmd.Touch;
            if (touch == null) return false;
            if (touch.Count > 1)
                return false;
            if (touch.Count > 0)
                cmd.MousePos = touch[0].Position;
            return true;
        }

        /// <summary>
        /// Scales by PixelRatio, then subtracts the offset. With PixelRatio 2 and offset (10,5),
        /// client (50,40) becomes server (90,75).
        /// </summary>
        Point ClientToServer(Point point)
        {
            var scale = InverseDisplayScale;
            return new Point((int)(point.X * scale - DisplayOffset.X),
               (int)(point.Y * scale - DisplayOffset.Y));
        }
        /// <summary>
        /// Inverse of ClientToServer: the offset is added first, then the result is scaled by
        /// 1/PixelRatio. Server (90,75) with offset (10,5) and ratio 2 gives client (50,40). Each
        /// value is truncated to int.
        /// </summary>
        public Rectangle ServerToClient(RectangleF rect, bool withOffset)
        {
            float scale = DisplayScale;
            // RectangleF is a struct, so Offset only changes the local copy of the caller's
            // rectangle.
            if (withOffset)
                rect.Offset(DisplayOffset);
            return new Rectangle((int)(scale*rect.Left), (int)(scale*rect.Top),
                (int)(scale*rect.Width), (int)(scale*rect.Height));
        }
        #endregion

        #region drag behavior
        protected void HandleDragOnElement(IDOMElement elem, Point delta)
        {
            if (elem == null) return;
            // The switch is over the constant DragModes.Self, so the element itself is moved by
            // the delta.
            switch (DragModes.Self)
            {
                default:
                    break;
                case DragModes.Self:
                    Move(elem, delta.X, delta.Y);
                    break;
                case DragModes.Children:
                    MoveChildren(elem, delta.X, delta.Y);
                    break;
                case DragModes.Split:
                    MoveSplitted(elem, delta.X, delta.Y);
                    break;
            }
        }
        internal static void Move(IDOMElement elem, int dx, int dy)
        {
            elem.Left += dx;
            elem.Top += dy;
        }

        /// <summary>
        /// Shifts every direct child by the same delta; grandchildren move only through their own
        /// positioning.
        /// </summary>
        internal static void MoveChildren(IDOMElement elem, int dx, int dy)
        {
            if (elem.Children != null)
            {
                foreach (var child in elem.Children)
                    Move(child, dx, dy);
            }
        }

        /// <summary>
        /// Treats elem as a splitter between its parent's children at index 0 and 2. The first
        /// grows by the delta and the third shrinks and shifts by it, so their combined extent
        /// stays the same. For dx=10, the first gets 10 wider, the third 10 narrower and 10 further
        /// right, and the splitter moves 10 right.
        /// </summary>
        internal static void MoveSplitted(IDOMElement elem, int dx, int dy)
        {
            var parent = elem.Parent[0];
            var right = elem.Parent[2];
            parent.Width += dx;
            right.Width -= dx;
            right.Left += dx;
            parent.Height += dy;
            right.Height -= dy;
            right.Top += dy;
            Move(elem, dx, dy);
        }
        #endregion


        public void Dispose()
        {
        }

        const string nl = "\r\n";
        public float DisplayScale
        {
            // Ratio 1 by default, which makes both conversions pure offset shifts.
            get { return 1.0f / PixelRatio; }
        }

        public float InverseDisplayScale
        {
            get { return PixelRatio; }
        }

        public static string RootDivNameSpace
        {
            get { return ALBELORClientNamespace + "root"; }
        }

        public static string DefaultAppContainerID { get { return ALBELORClientNamespace + "appcontainer"; } }

        /// <summary>
        /// Wraps the JSON encoding in parentheses, so the text reads as one JavaScript expression.
        /// </summary>
        public static string Encode(MessageList messages)
        {
            return "( " + JSON.Encode(messages) + " )";
        }

        /// <summary>
        /// Renders if needed and rebuilds DOM only when the virtual root changed. Each rebuild gets
        /// a new version number and a fresh key map, which the root and the adapter share, so
        /// RegisterElementForKey calls made during building go to the new map.
        /// </summary>
        public void CreateDOM()
        {
            SafeRenderIfNecessary();
            VNode.ProcessBreakOn();
            if (CurrentNode != LastReconciledNode)
            {
                // A new root object is what later tells SyncRemote and BuildCode that DOM differs
                // from LastDOM.
                DOM = new HTMLElementRoot { Version = ++DOMVersion};
                ElementByKey = DOM.ElementByKey = new Dictionary<object, HTMLElement>();
                Engine.BuildIntoHtmlElement(CurrentNode, DOM, this);

                // Move elements that must be moved
                // Separated in two steps, because we need to modify the hierarchy
                // while looking for those element through the hierarchy
                MoveDOMParentElements(DOM);

                // Remembered so that a later CreateDOM without a new render does no work.
                LastReconciledNode = CurrentNode;
            }
        }

        /// <summary>
        /// Move element with DOM parent attribute, id any is found
        /// </summary>
        void MoveDOMParentElements(HTMLElement root)
        {
            // Pairs are collected first and applied afterwards, because changing Children during
            // DoForAll would alter the tree being walked.
            List<(HTMLElement, HTMLElement)> tomove = new List<(HTMLElement, HTMLElement)>();
            root.DoForAll(element =>
            {
                var n = element.Node;
                var key = n?.DOMParentKey;
                if (key != null)
                {
                    // Keys with no registered element, or a null one, are ignored, and an element
                    // already under its target is not moved.
                    if (ElementByKey.TryGetValue(key, out var newparent) && newparent != null)
                    {
                        if (newparent != element.Parent)
                            tomove.Add((element, newparent));
                    }
                }
            });
            foreach (var (elem,newparent) in tomove)
            {
                // We removed it from its parent silently, because it must appear as if it did not move
                elem.Parent?.Children?.Remove(elem);
                // We added it to its new parent silently, because it must appear as if it did not move
                newparent.Add(elem);
            }
        }

        internal void RegisterElementForKey(HTMLElement element)
        {
            // The indexer overwrites, so for duplicate keys the element registered last wins.
            ElementByKey[element.Key] = element;
        }

        /// <summary>
        /// Renders only while CurrentNode is null and reconciles against the last reconciled tree.
        /// A throw is retried after 200 ms, up to 20 attempts, so there are at most 19 waits (3.8
        /// s). After the 20th failure the full exception text becomes the displayed content.
        /// </summary>
        void SafeRenderIfNecessary()
        {
            if (CurrentNode != null) return;
            var tries = 0;
            while (true)
            {
                try
                {
                    CurrentNode = (RenderRoot?.Invoke())??new VNode(VNodeType.Div);
                    Engine.Reconcile(CurrentNode, LastReconciledNode);
                    break;
                }
                catch (Exception e)
                {
                    tries++;
                    Trace.WriteLine($"render exception #{tries}/20: {e.Message}");
                    if (tries >= 20)
                    {
                        var msg = e.ToString();
                        Trace.WriteLine(msg);
                        CurrentNode = ALBELOR.UI.React.DOM.Text(msg, ALBELOR.UI.React.DOM.DefaultStyles.SystemErrorMessage, null);
                        break;
                    }
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Each access creates a new element; these are factories, not shared instances.
        /// </summary>
        public HTMLElement NewDiv { get { return  new HTMLElement(HTMLTag.Div); } }

        public HTMLElement NewAnchor { get { return  new HTMLElement(HTMLTag.Anchor); } }

        public HTMLElement NewImg { get { return new HTMLElement(HTMLTag.Img); } }

        public static void MarkAsContentProvider(HTMLElement html)
        {
            // Sets a fixed DataUrl marker on the element.
            html.DataUrl = "c";
        }

        void AddInputPart(HTMLElement parent, HTMLTag tag, string text)
        {
            // An empty ClassText gives the part no CSS class.
            var div = new HTMLElement(tag) { Text = text, ClassText = string.Empty };
            parent.Add(div);
        }

        /// <summary>
        /// Fast path: text with no leading space and no newline comes back unchanged. Otherwise
        /// each line separated by '\n' has its leading spaces turned into &amp;nbsp;. "  ab\n c"
        /// becomes "&amp;nbsp;&amp;nbsp;ab\n&amp;nbsp;c"; tabs and '\r' stay as they are.
        /// </summary>
        internal static string ReplaceLineStartNonBlankSpaces(string text)
        {
            if (!text.StartsWith(" ") && text.IndexOf("\n") < 0)
                return text;
            var lines = text.Split('\n');
            for (int i = 0, n = lines.Length; i < n; i++)
                lines[i] = ReplaceStartSpaces(lines[i]);
            return string.Join("\n", lines);
        }

        internal static string ReplaceStartSpaces(string text)
        {
            // Counts leading spaces only. An empty string, or one with none, is returned as is,
            // and an all-space line becomes all &nbsp;.
            var n = text.Length;
            var i = 0;
            for (; i < n; i++)
                if (text[i] != ' ')
                    break;
            if (i <= 0)
                return text;
            var sb = new StringBuilder();
            for (var j = 0; j < i; j++)
                sb.Append(HtmlNonBlankSpace);
            sb.Append(text.Substring(i));
            return sb.ToString();
        }

        #region HTML, inits and public handlings

        public const string HtmlNonBlankSpace = "&nbsp;";
        public const string HtmlNewline = "<br />";

        /// <summary>
        /// Mutable, but html_form is built from it once, at type initialization; a later change
        /// affects RootDivNameSpace, DefaultAppContainerID and GetALBELORScript, but not the form
        /// markup.
        /// </summary>
        public static string ALBELORClientNamespace = "aclclient_";
        public const string ALBELORClientModuleName = "ALBELORClient";

        #region HTML code
        const string html_doctype = @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">

<html xmlns=""http://www.w3.org/1999/xhtml"" >
";

        static readonly string html_defaultcss_reset = @"html { overflow: auto; height: 100%; }
body { font-size:100%; margin:0; padding:0; border:0; overflow:auto; width:100%; min-height:100%;font-family: ""Open Sans"", -apple-system, BlinkMacSystemFont, ""Segoe UI"", Roboto, ""Helvetica Neue"", Arial, sans-serif, ""Apple Color Emoji"", ""Segoe UI Emoji"", ""Segoe UI Symbol"";}
";

        /// <summary>
        /// Combines a border-box reset and form-control defaults with rules for each LayoutClasses
        /// name, so the class names in generated markup and these selectors share one source.
        /// </summary>
        public static readonly string html_defaultcss = @"*, *:before, *:after { -moz-box-sizing: border-box; -webkit-box-sizing: border-box; box-sizing: border-box; }
input, button, select, textarea {
  margin: 0;
  font: inherit;
  line-height: inherit;
    border-radius: 0;
}
input { white-space: normal; }
textarea { white-space: pre-wrap; resize: vertical; }
."+LayoutClasses.Row+@" { display: inline-block; vertical-align: top; }
."+LayoutClasses.RowParent+@" { white-space: nowrap; }
."+LayoutClasses.Flow+@" { float:left; }
."+LayoutClasses.Col+@" { }
."+LayoutClasses.ClearBoth+@" { clear: both }
."+LayoutClasses.ContainFloats+@":after { content: ' '; display: block; height:0; clear: both; }
."+LayoutClasses.OverlayParent+@" { position:relative; }
."+LayoutClasses.OverlayChild+@" { position:absolute; left:0; top:0; }
."+LayoutClasses.FlexRow+@" { display: flex; flex-flow: row nowrap; }
."+LayoutClasses.FlexRowFlow+@" { display: flex; flex-flow: row wrap; }
."+LayoutClasses.FlexCol+@" { display: flex; flex-flow: column nowrap; }
."+LayoutClasses.FlexColFlow+@" { display: flex; flex-flow: column wrap; }
";

        public const string StylePrefix = "ALBELOR_";
        public static class LayoutClasses
        {
            // Use this to put floating child divs back in parent divs
            public static readonly string RowParent = StylePrefix+"rp";
            // Use to contain float inside of div
            public static readonly string ContainFloats = StylePrefix + "cf";
            // Use for cf child divs to move under directly parent divs
            public static readonly string ClearBoth = StylePrefix + "cb";
            // Needed to put childs one after another in parent div. One is float, other is cf. Combine them in order (first child one, second child other).
            public static readonly string Row = StylePrefix + "r";
            // Only to document style. Top-Level vertical classes can all be closed
            public static readonly string Col = StylePrefix + "c";
            // Used for vertical inline parent divs
            public static readonly string Flow = StylePrefix + "f";
            /// <summary>
            /// Two class names separated by a space, meant to be used together as one class
            /// attribute value.
            /// </summary>
            public static readonly string ColFlow = ClearBoth + " " + Flow;
            // Puts relatively positioned div around parent div to serve as a point of reference for overlayed children.
            public static readonly string OverlayParent = StylePrefix + "op";
            // Used to overlay childs in parent div
            public static readonly string OverlayChild = StylePrefix + "oc";
            // Used to lay childs in line
            public static readonly string FlexRow = StylePrefix + "fr";
            // Used for wrapped children if flex contairer does not fit.
            public static readonly string FlexRowFlow = StylePrefix + "frf";
            // Used to lay childs in column
            public static readonly string FlexCol = StylePrefix + "fc";
            // Used for wrapped children if flex contairer does not fit.
            public static readonly string FlexColFlow = StylePrefix + "fcf";
        }

        public class UserAgentSpecificCode
        {
            /// <summary>
            /// Head snippets inserted at %USERAGENTHEADCODE%, and CSS snippets at
            /// %USERAGENTCSSCODE%, chosen by RootPage from the user agent.
            /// </summary>
            public const string IPhoneOS = @"<meta content=""yes"" name=""apple-mobile-web-app-capable"" />
<meta name=""viewport"" content=""width=device-width, initial-scale=1"" />
";

            public const string Android = @"<meta content=""yes"" name=""mobile-web-app-capable"" />
<meta name=""viewport"" content=""width=device-width"" />
";

            public const string TouchDeviceCSS = @":focus { outline:none; }
";

            public const string IECSS = @"::-ms-clear { display: none; }
";

            public const string GeckoCSS = @"           img:-moz-loading { visibility: hidden; }
           img:-moz-broken { -moz-force-broken-image-icon: 0; }
";
            public const string IEHead = @"<meta http-equiv=""X-UA-Compatible"" content=""IE=edge,chrome=1"">
";
        }

        static class DownloadMessage
        {
            /// <summary>
            /// Texts in six languages; GetDownloadPage sets the thread language before they are
            /// used as replacement text.
            /// </summary>
            public static InternationalString Started = InternationalString.T("The download starts automatically.",
                         "Der Download wird automatisch gestartet.",
                         "De download zal automatisch beginnen.",
                         "La descarga comenzará automáticamente.",
                         "Le téléchargement démarre automatiquement.",
                         "Il download inizierà automaticamente.");
            public static InternationalString Link = InternationalString.T("If necessary please use the following link:",
                         "Bei Bedarf verwenden Sie bitte diesen Link:",
                         "Gelieve indien nodig de volgende link:",
                         "Por favor, si es necesario, utilice el siguiente enlace:",
                         "S'il vous plaît, si nécessaire, utilisez le lien suivant:",
                         "Per favore, se necessario, utilizzare il seguente link:");
        }

        const string html_body_initclient =
"<body>\r\n";

        /// <summary>
        /// Markup for embedding: a multipart POST form to "upload" whose target is the hidden
        /// iframe below, so uploads do not navigate the page. It holds the root, animation, trace,
        /// alert and icon containers, all with ids prefixed by the client namespace.
        /// </summary>
        static readonly string html_form =
$@"<form id=""{ALBELORClientNamespace}form"" method=""POST"" autocomplete=""off"" enctype=""multipart/form-data"" target=""{ALBELORClientNamespace}uploadiframe"" accept-charset=""utf-8"" action=""upload"" >
  <input style=""display:none;"" type=""text"" name=""_username"" />
  <input style=""display:none;"" type=""password"" name=""_password"" />
  <div id=""{ALBELORClientNamespace}root""></div>
  <div id=""{ALBELORClientNamespace}anim"" style=""position:fixed;left:0px;top:0px;width:0px;height:0px""></div>
  <div id=""{ALBELORClientNamespace}trace"" style=""position:absolute;left:800px;top:0px;font-size:8pt;border: solid 1px gray;display:none"" onclick=""traceclear()"" ></div>
  <div id=""{ALBELORClientNamespace}alert"" style=""position:fixed;bottom:0;width:100%;font-size:16px;font-weight:bold;background-color:red;color:white;text-align:center;z-index:9999;padding:5px;display:none;tabindex:0;"" ></div>
  <div id=""{ALBELORClientNamespace}icon"" style=""position:fixed;left:0px;top:0px;width:0px;height:0px;display:none""></div>
</form>
  <iframe name=""{ALBELORClientNamespace}uploadiframe"" style=""border: 0px; width: 0px; height: 0px; display:block;"">upload target iframe</iframe>";

        /// <summary>
        /// Template with four of the placeholders below; the CSS sits inside an HTML comment within
        /// the style element.
        /// </summary>
        const string html_docheader =
            @"<head>
%USERAGENTHEADCODE%
%APPLICATIONHEADCODE%
    <title>ALBELOR Client</title>
    <meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8""/>
    <link rel=""shortcut icon"" type=""image/x-icon"" href=""/favicon.ico"">
    <style type=""text/css""><!--
%DEFAULTCSSCODE%
%USERAGENTCSSCODE%        -->
    </style>
    <noscript><h1>Sorry, this page needs Javascript.</h1></noscript>
</head>
";

        const string UserAgentHeadCodePlaceholder = "%USERAGENTHEADCODE%";
        const string UserAgentCSSCodePlaceholder = "%USERAGENTCSSCODE%";
        const string ApplicationHeadCodePlaceholder = "%APPLICATIONHEADCODE%";
        const string DefaultCSSCodePlaceholder = "%DEFAULTCSSCODE%";
        /// <summary>
        /// Not used by any code shown here.
        /// </summary>
        const string ApplicationStyleSheetPlaceHolder = "%APPLICATIONSTYLESHEET%";
        const string ApplicationBodyPlaceholder = "%APPLICATIONBODY%";

        const string html_bodyhtmlend = "</body></html>";

        /// <summary>
        /// Markers inside embedScript's URL, replaced per request with query parameters or with
        /// nothing.
        /// </summary>
        const string LanguageArg = "__LANGUAGEARG__";
        const string MachineIdArg = "__MACHINEIDARG__";

        /// <summary>
        /// Evaluated once at type initialization, so Application.SingleApp is read only once, and
        /// the deferred script loads after parsing.
        /// </summary>
        static readonly string embedScript = $@"<script type=""text/javascript"" src=""aclclient?{(ALBELOR.UI.Manager.Application.SingleApp ? "singleapp" : "app")}{LanguageArg}{MachineIdArg}"" defer></script>";

        /// <summary>
        /// An interpolated verbatim string, so its CSS braces are doubled; the video page below is
        /// not interpolated and uses single braces. It refreshes to %PATH% after 0 seconds and also
        /// shows a manual link.
        /// </summary>
        const string html_downloadpage =
$@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">

<html xmlns=""http://www.w3.org/1999/xhtml"" >
<head>
<meta http-equiv=""refresh"" content=""0;URL=%PATH%"">
<meta http-equiv=""Content-Type"" content=""text/html;charset=utf-8"">
    <title>%FILE%</title>
    <style type=""text/css""><!--
        * {{ font-size:120%; font-family: Arial; }}
        a {{ text-decoration:none; }}
        -->
    </style>
    <link rel=""shortcut icon"" type=""image/x-icon"" href=""/favicon.ico"">
</head><body>
<p>%DOWNLOADSTARTED%</p>
<p>%DOWNLOADLINK%<br>
<a href=""%PATH%"">%FILE%</a></p>
</body></html>";

        const string html_favicon =
            @"    <link rel=""shortcut icon"" type=""image/x-icon"" href=""/favicon.ico"">
";

        const string html_videopage =
            @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">

<html xmlns=""http://www.w3.org/1999/xhtml"" >
<head>
    <title>%FILE%</title>
    <style type=""text/css""><!--
        * { font-size:120%; font-family: Arial; }
        a { text-decoration:none; }
        -->
    </style>
    <link rel=""shortcut icon"" type=""image/x-icon"" href=""/favicon.ico"">
</head><body style=""background-color: #808080;"">
<video controls autoplay>
  <source src=""%PATH%"" type=""%MIMETYPE%"" />
</video>
<p><a href=""%PATH%"">%FILE%</a></p>
</body></html>";

        const string html_redirectpage =
            @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">

<html xmlns=""http://www.w3.org/1999/xhtml"" >
<body onload=""location.replace('%URL%')"">
<h1><a href=""%URL%"">%URL%</h1></body></html>";

        #endregion // HTML code
        #endregion


        /// <summary>
        /// Null means the script comes from assembly resources and is cached; a file path means it
        /// is reread on each call.
        /// </summary>
        public static string ClientJSPath;
        public const string ClientJSFileName = @"client.js";

        public HTMLElementRoot DOM;
        float PixelRatio = 1.0f;
        public PointF DisplayOffset = PointF.Empty;
        public string ImageBaseUrl = string.Empty;
        public string FontBaseUrl = string.Empty;

        /// <summary>
        /// Replaced by CreateDOM on every rebuild; used by MoveDOMParentElements to resolve
        /// DOMParentKey values.
        /// </summary>
        internal Dictionary<Object, HTMLElement> ElementByKey = new Dictionary<object, HTMLElement> ();
        /// <summary>
        /// The DOM the client is assumed to have; SyncRemote diffs against it, and HandleCommand
        /// walks back from it through Original links.
        /// </summary>
        public HTMLElementRoot LastDOM = new HTMLElementRoot();

        /// <summary>
        /// Functions waiting to be sent; null or empty means nothing is pending.
        /// </summary>
        List<JSFunc> FunctionsToSendToClient;
        /// <summary>
        /// Key filters already sent in this client session, so AddKeyFilter is emitted once per
        /// filter.
        /// </summary>
        readonly HashSet<JSFunc> FunctionsOnClient = new HashSet<JSFunc>();
        /// <summary>
        /// Every function registered so far; ResetClient queues all of them again for a fresh
        /// client.
        /// </summary>
        readonly HashSet<JSFunc> RegisteredFunctions = new HashSet<JSFunc>();

        /// <summary>
        /// Highest CSS class id already sent; GetStyleList sends only newer ones.
        /// </summary>
        public int LastSentStyleId;

        public static decimal AnimationLength = 0.4M;
        internal bool FlexBox = DefaultFlexBox;
        public const bool DefaultFlexBox = true;

        public const string CSSVersionKey = "v";
        public const string CSSREMKey = "rem";

        public const string SessionHashKey = "s";

        public static bool SupportREMScaling = true;

        internal bool AutoCapitalization = true;

        /// <summary>
        /// Set when the type loads and reset by UpdateCSSVersion; GetThemeURL puts it in URLs to
        /// break browser caches.
        /// </summary>
        static DateTime CSSVersionTimestamp = DateTime.UtcNow;

#region Rework with VNodes

        /// <summary>
        /// Joins the pending function code one per line and clears the queue, so each function is
        /// sent once until ResetClient queues them again. Returns null when nothing is pending.
        /// </summary>
        string CollectRegisteredJSCode()
        {
            if (FunctionsToSendToClient == null || FunctionsToSendToClient.Count == 0)
                return null;
            var sb = new StringBuilder();
            foreach (var jsfunc in FunctionsToSendToClient)
                sb.AppendLine(jsfunc.Code);
            FunctionsToSendToClient = null;
            return sb.ToString();
        }

        /// <summary>
        /// Walks DOM, which must be built first. Registration code is collected after the walk, so
        /// functions registered during it are included.
        /// </summary>
        public void CollectJSCode(out string registerJSCode, out string runJSCode)
        {
            var runjs = new StringBuilder();
            CollectJSCode(DOM, RegisterJSFunc, code => runjs.AppendLine(code));
            registerJSCode = CollectRegisteredJSCode();
            runJSCode = runjs.ToString();
        }

        internal void RegisterJSFunc(JSFunc jsfunc)
        {
            // HashSet.Add returns false for duplicates, so a function is queued at most once no
            // matter how many nodes reference it.
            if (RegisteredFunctions.Add(jsfunc))
                (FunctionsToSendToClient ?? (FunctionsToSendToClient = new List<JSFunc>())).Add(jsfunc);
        }

        void CollectJSCode(HTMLElement elem, Action<JSFunc> registerJS, Action<string> runJS)
        {
            var curele = elem.Node;
            if (curele != null)
            {
                if (curele.RegisterJS != null)
                    registerJS(curele.RegisterJS);
                var code1 = curele.RunJS;
                if (code1 != null)
                {
                    try
                    {
                        // RunJS is one-shot: it is cleared below even if it throws, and exceptions
                        // are dropped so one failing node does not stop the walk. Each result is
                        // wrapped as ExecOnElement("path", code);.
                        var code = code1();
                        if (!string.IsNullOrEmpty(code))
                            runJS($@"ExecOnElement( ""{elem.Path}"", {code} );");
                    }
                    catch (Exception)
                    {
                    }
                    curele.RunJS = null;
                }
                var keyfilter = curele.OnKeyFilter;
                // The filter is sent only the first time FunctionsOnClient accepts it in this
                // client session.
                if (keyfilter != null && FunctionsOnClient.Add(keyfilter))
                    runJS($@"AddKeyFilter( ""{keyfilter.ID}"", {keyfilter.Code} );");
            }
            if (elem.Children != null)
                foreach (var child in elem.Children)
                    CollectJSCode(child, registerJS, runJS);
        }

        public void ResetClient()
        {
            // An empty LastDOM makes the next SyncRemote send the whole DOM, and the cleared and
            // requeued function sets make the new client receive all JavaScript again.
            LastDOM = new HTMLElementRoot();
            FunctionsOnClient.Clear();
            FunctionsToSendToClient = RegisteredFunctions.ToList();
            ResetComponents(CurrentNode);
        }

        /// <summary>
        /// Walks the virtual tree depth-first and resets the state of every node that implements
        /// IComponentNode.
        /// </summary>
        private static void ResetComponents(VNode node)
        {
            if (node == null)
                return;
            var cNode = node as IComponentNode;
            if (cNode != null)
                cNode.ResetState();
            if (node.Children != null)
                foreach (var child in node.Children)
                    ResetComponents(child);
        }

        public const string HTMLPixel = "px";

        /// <summary>
        /// Depth-first search returning the element itself, or the first descendant, that carries a
        /// virtual node; null if none does.
        /// </summary>
        static HTMLElement GetNodeChild(HTMLElement html)
        {
            if (html.Node != null) return html;
            var children = html.Children;
            if (children != null)
                foreach (var child in children)
                {
                    var c = GetNodeChild(child);
                    if (c != null) return c;
                }
            return null;
        }

        /// <summary>
        /// Appends every cached style whose id is greater than LastSentStyleId and moves that
        /// marker to the highest id seen. With marker 5 and cached ids 3, 6 and 8, styles 6 and 8
        /// are sent and the marker becomes 8.
        /// </summary>
        public string GetStyleList()
        {
            var style = new StringBuilder();
            var lastid = LastSentStyleId;
            var cnt = 0;
            foreach (HTMLElement.CSSClass S in HTMLElement.CSSCache.Values)
            {
                if (S.Id > LastSentStyleId)
                {
                    if (lastid < S.Id)
                        lastid = S.Id;
                    style.Append(S.Style);
                    cnt++;
                }
            }
            string res = style.ToString();
            LastSentStyleId = lastid;
            return res;
        }

        /// <summary>
        /// after some Changes to the DOM, update of rendered application with new content is needed
        /// </summary>
        /// <returns></returns>
        public MessageList SyncRemote(bool preserveFocus = true)
        {
            var messages = new MessageList();

            // The diff runs only when DOM is a different object from LastDOM, and an update
            // message is added only when it holds operations or HTML.
            if (DOM != LastDOM)
            {
                var update = new DOMUpdate(DOM, LastDOM) { PreserveFocus = preserveFocus };
                if (update.Ops.Length > 0 || update.Html.Length > 0)
                    messages.Add(Message.UpdateDOM(update));
            }
            // The version is always sent, so the client can return it with its next command.
            messages.Add(Message.SetVar("version", DOMVersion.ToString()));
            // From here on the client is assumed to hold this DOM.
            LastDOM = DOM;
            return messages;
        }

        /// <summary>
        /// Gets the base-HTML from ALBELOR-Client for a User-Agent.
        /// </summary>
        /// <param name="userAgent">User-Agent of the browser</param>
        public static string GetRootPage(string userAgent, string languageCode, string machineId)
        {
            // Only user agent and language select the cached page; machineId is applied freshly on
            // each call.
            return RootPage.Lookup(userAgent, languageCode).GetRootPage(machineId);
        }

        public static string GetALBELORScript(string rootUrl, string embedDivId, bool standAlone = true, string language = null, string machineId = null, int commandTimeOut = 2000, bool enableWebSocket = true)
        {
            string jsBool(bool val) => val ? "true" : "false";
            // Replaces the client script's tokens with quoted or literal values. A null language
            // or machineId concatenates as empty, giving "", and an empty div id falls back to
            // DefaultAppContainerID.
            var script = RootPage.GetRawALBELORClientScript();
            if (string.IsNullOrEmpty(embedDivId))
                embedDivId = DefaultAppContainerID;
            return script.Replace("__ROOTURL__", "\"" + rootUrl + "\"")
                .Replace("__EMBEDDIVID__", "\"" + embedDivId + "\"")
                .Replace("__STANDALONE__", jsBool(standAlone))
                .Replace("__ENABLEWEBSOCKET__", jsBool(enableWebSocket))
                .Replace("__LANGUAGE__", "\"" + language + "\"")
                .Replace("__MACHINEID__", "\"" + machineId + "\"")
                .Replace("__ACLCLIENTNAMESPACE__", ALBELORClientNamespace)
                .Replace("__COMMANDTIMEOUT__", commandTimeOut.ToString());
        }

        public static string GetInitialEmbeddedHtml()
        {
            return html_form;
        }

        public static string GetInitialEmbeddedCSS(string baseUrl, bool usePrivateFonts)
        {
            // Returns the static default CSS; neither parameter affects the result.
            return html_defaultcss;
        }

        static bool IsGecko(string userAgent)
        {
            return userAgent.Contains("Gecko/"); // not only Firefox but also Seamonkey, K-Meleon, Flock, Camino, Galeon, Epiphany, Konqueror, SlimBrowser, SubEthaEdit, XeNoNeX, FrontView Expression, Original Chimera and GNOME Web
        }

        /// <summary>
        /// Determines if the requesting device is a mobile iPhone/iPod/iPad.
        /// </summary>
        /// <param name="userAgent">the user-agent as submitted by the client browser</param>
        /// <returns>true, if the client is a mobile Apple Device</returns>
        public static bool IsiPhoneOS(string userAgent)
        {
            // Null-safe, unlike IsInternetExplorer and IsGecko, which RootPage calls only after
            // checking for null or empty.
            return userAgent != null &&
                (
                    userAgent.IndexOf("iPhone") >= 0
                    || userAgent.IndexOf("iPod") >= 0
                    || userAgent.IndexOf("iPad") >= 0
                );
        }

        /// <summary>
        /// Determines if the requesting device is an Android mobile device.
        /// </summary>
        /// <param name="userAgent">the user-agent as submitted by the client browser</param>
        /// <returns>true, if the client is an Android device</returns>
        public static bool IsAndroid(string userAgent)
        {
            return userAgent != null && userAgent.IndexOf("Android") >= 0;
        }

        public static bool IsInternetExplorer(string userAgent)
        {
            return userAgent.IndexOf("Trident") >= 0;
        }

        internal static string GetDownloadPage(string path, string filename, Languages language)
        {
            // Sets the language of the calling thread, which stays set after return, so the
            // international messages render in that language.
            Sys.Local.SetCurrentThreadLanguage(language);
            // Replace changes every occurrence, so both uses of %PATH% and %FILE% are filled.
            return html_downloadpage.Replace("%DOWNLOADSTARTED%", DownloadMessage.Started)
                                    .Replace("%DOWNLOADLINK%", DownloadMessage.Link)
                                    .Replace("%PATH%",path)
                                    .Replace("%FILE%",filename);
        }

        internal static string GetVideoPage(string path, string filename, string mimetype)
        {
            return html_videopage.Replace("%PATH%", path)
                .Replace("%FILE%", filename)
                .Replace("%MIMETYPE%",mimetype);
        }

        internal static string GetRedirectPage(string url)
        {
            return html_redirectpage.Replace("%URL%", url);
        }

        /// <summary>
        /// Builds the DOM if needed; false means nothing changed since the last sync. Otherwise the
        /// new DOM is marked against LastDOM.
        /// </summary>
        public bool BuildCode()
        {
            CreateDOM();
            if (DOM == LastDOM) return false;
            DOM.DetectChanges(LastDOM);
            return true;
        }

        #region HandleCommand
        public bool HandleCommand(ALBELOR.UI.Manager.Command cmd)
        {
            if (cmd != null)
            {
                // A nonzero version makes the lookup use the DOM the client actually had. For
                // example, with LastDOM at version 7 and the command at 5, Original links are
                // followed until a version of 5 or lower is found, and that tree's Original links
                // are then removed.
                var last = LastDOM;
                var version = cmd.Version;
                if (version != 0)
                {
                    while (last != null && last.Version > version)
                        last = (HTMLElementRoot)last.Original;
                    last?.RemoveOriginalInTree();
                }
                // Element lookup and drag-item resolution use this possibly older tree, so paths
                // match what the client showed.
                HTMLElement finger = IdentifyNodeAndElementForCommandInDOM(cmd,last);
                if (cmd.DragItems != null)
                    foreach (var item in cmd.DragItems)
                        item.Node = last?.ElementsByPath(item.ID).LastOrDefault()?.Node;
                switch (cmd.Name)
                {
                    case "drag":
                        // Uses cmd.Point as received, before the coordinate conversion below.
                        HandleDragOnElement(finger,cmd.Point);
                    break;
                    case "textchanged":
                        // Follows Successor links to the newest element standing for the same
                        // node, so the text lands in the current tree.
                        while (finger?.Successor != null)
                            finger = finger.Successor;
                        if (finger != null)
                            finger.Text = cmd.Text;
                        else
                            Trace.WriteLine("cannot find element for text change! "+cmd.Text);
                    break;
                }
            }
            // True only for a null command or one without a name; every named command returns
            // false.
            if (cmd == null || cmd.Name == null)
                return true;
            // From here on, mouse and touch positions are in server coordinates.
            cmd.MousePos = ClientToServer(cmd.MousePos);
            ClientToServerForTouchInfo(cmd.Touch);
            ClientToServerForTouchInfo(cmd.TouchStart);
            switch (cmd.Name)
            {
                case "runapp":
                    ResetClient();
                    break;
                case "touchstart":
                    StartTouchInfo = cmd.Touch;
                    MoveTouchInfo = null;
                    SetMouseTouchElement(cmd);
                    break;
                case "touchmove":
                {
                    if (cmd.TouchStart != null)
                        StartTouchInfo = cmd.TouchStart;
                    MoveTouchInfo = cmd.Touch;
                    break;
                }
                case "touchend":
                {
                    if (cmd.TouchStart != null)
                        StartTouchInfo = cmd.TouchStart;
                    // A touchend counts as a tap only with a single start touch, no separate move
                    // set, the same Window and zero moves. It is then rewritten in place into a
                    // click at the start position for the caller to handle; anything else is just
                    // traced.
                    if (StartTouchInfo?.Count == 1)
                    {
                        if (!(MoveTouchInfo != null && StartTouchInfo != MoveTouchInfo))
                            if (cmd.Touch != null && StartTouchInfo.Window == cmd.Touch.Window && cmd.Touch.MoveCount == 0)
                            {
                                    // Only a tap without a move
                                    cmd.MousePos = StartTouchInfo[0].Position;
                                    cmd.Name = "click";
                                    break;
                            }
                    }
                    Trace.WriteLine($"ignoring touchend with touch:{cmd.Touch} start:{StartTouchInfo?.ToString()} move:{MoveTouchInfo}");
                    break;
                }
            }
            return false;
        }

        static HTMLElement IdentifyNodeAndElementForCommandInDOM(Command cmd, HTMLElementRoot dom)
        {
            if (dom == null) return null;
            var idelem = cmd.IdElement;
            if (idelem == null) return null;
            // Path lookup returns the elements along the path; the last is the target. Its node
            // goes to cmd.Node, and the non-null nodes along the way go to cmd.NodePath.
            var help = dom.ElementsByPath(idelem).ToArray();
            var last = help.LastOrDefault();
            cmd.Node = last?.Node;
            cmd.NodePath = help.Select(e => e.Node).Where(n => n != null).ToArray();
            return last;
        }

        #endregion // HandleCommand

        public static void UpdateCSSVersion()
        {
            // Every later GetThemeURL built from the global timestamp gets a new v value, so
            // browsers fetch the CSS again.
            CSSVersionTimestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Creates valid URLs for current DOM. Cache is being broken using current timestamp, so that the files are transmitted again
        /// from the server, as soon as they change. Must add the REM value from current user agent to
        /// avoid resolution dependent breakage on windows clients.
        /// </summary>
        internal static string GetThemeURL(string staticRootUrl, string filePath, float remPixel)
        {
            var filename = System.IO.Path.GetFileName(filePath);
            // With predefined styles, the file's own write time is used; otherwise the global CSS
            // version time.
            var lastchangetime = Manager.Application.UsePredefinedStyles ?
                        File.GetLastWriteTimeUtc(filePath)
                        : CSSVersionTimestamp;
            var dtModified = lastchangetime.ToString("yyyyMMddHHmmss");
            var url = $"{staticRootUrl}{Server.RequestNames.CSS}{filename}?{CSSVersionKey}={dtModified}";
            if (SupportREMScaling && remPixel > 0) // > when some rem value is in response stream (REM==root element font size in css)
            {
                // Invariant culture with up to four decimals: 16.5 gives "&rem=16.5" and 16 gives
                // "&rem=16", whatever the server locale.
                var parameter = remPixel.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
                url += "&" + CSSREMKey + "=" + parameter;
            }
            return url;
        }

        #endregion
    }
}
