/*
 * Caches GDI+ drawing objects and loads font packages shipped as zip files. Fonts, pens, brushes,
 * string formats and rounded-rectangle paths live in [ThreadStatic] tables, so each thread lazily
 * builds and reuses its own instances. FontInfoMap, the PrivateFont list and the shared
 * PrivateFontCollection are used by all threads, with locks around their updates. LoadFonts feeds
 * zip files to PrivateFont.Load, which groups entries by base name and reads each package's CSS
 * for family, style and weight. GetFont then prefers a matching private font and loads its .ttf
 * into the shared PrivateFontCollection on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using ALBELOR.UI;
using System.Globalization;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using ALBELOR.Drawing;
using ICSharpCode.SharpZipLib.Zip;

namespace ALBELOR.Drawing
{
    public partial class GDICache
    {
        /// <summary>
        /// Bit flags that callers combine. Bits 0-2 choose horizontal alignment and bits 3-5
        /// vertical alignment, and each mask isolates one group so GetStringFormat can switch on
        /// it. Setting two bits of one group matches no case, so that alignment stays at its
        /// default.
        /// </summary>
        [Flags]
        public enum StringFormatTypes
        {
            Left = 0x0001,
            Center = 0x0002,
            Right = 0x0004,
            HorizontalMask = 0x0007,

            Top = 0x0008,
            Middle = 0x0010,
            Bottom = 0x0020,
            VerticalMask = 0x0038,

            NoWrap = 0x0040,
            NoClip = 0x0080,
        }

        /// <summary>
        /// Hash key for GetGraphicsPath. Two keys are equal when both rectangle and rounding are
        /// equal, so equal inputs share one cached path.
        /// </summary>
        private class GraphicsPathKey
        {
            private Rectangle _Rect;
            private Rounding _Rounding;

            public GraphicsPathKey(Rectangle rect, Rounding rounding)
            {
                _Rect = rect;
                _Rounding = rounding;
            }

            public override bool Equals(object obj)
            {
                GraphicsPathKey k = obj as GraphicsPathKey;
                if(k == null)
                    return false;

                return k._Rect == _Rect && k._Rounding == _Rounding;
            }

            public override int GetHashCode()
            {
                // XOR of both hashes: equal keys give equal hashes, and a collision only costs an
                // extra Equals call.
                return _Rect.GetHashCode() ^ _Rounding.GetHashCode();
            }
        }

        #region FontCache

        /// <summary>
        /// Per-thread map from the lowercased "name;style;size" key to a Font. It is null on any
        /// thread that has not called GetFont yet, hence the lazy creation there.
        /// </summary>
        [ThreadStatic]
        static Dictionary<string, Font> FontMap;
        /// <summary>
        /// Private fonts this thread has obtained through GetPrivateFont. The list is replaced by a
        /// new one rather than modified in place.
        /// </summary>
        [ThreadStatic]
        public static List<PrivateFont> PrivateFontsUsed;
        const int MaxFontQueue = 256;

        /// <summary>
        /// Shared by all threads and guarded by lock(FontInfoMap) in GetFontInfo. Each FontInfo
        /// maps to itself, so the first calculated instance is returned for every equal key.
        /// </summary>
        static Dictionary<FontInfo, FontInfo> FontInfoMap;
        /// <summary>
        /// Defaults for null GetFont arguments, taken once from the menu font in the static
        /// constructor.
        /// </summary>
        static string DefaultFontName;
        static string DefaultFontStyle;
        static string DefaultFontSize;

        /// <summary>
        /// PenMap, BrushMap, StringFormats and GraphicsPathCache are per-thread Hashtables created
        /// on first use by their getters. Cached objects are shared by every caller on that thread,
        /// so callers must not dispose or change them.
        /// </summary>
        [ThreadStatic]
        static Hashtable PenMap;

        [ThreadStatic]
        static Hashtable BrushMap;

        [ThreadStatic]
        static Hashtable StringFormats;

        [ThreadStatic]
        static Hashtable GraphicsPathCache;

        /// <summary>
        /// _ScreenResolution and _ScreenSystemFont are [ThreadStatic]. A value set on one thread is
        /// not seen by others, which read the type's default until they set it themselves.
        /// </summary>
        [ThreadStatic]
        private static Size _ScreenResolution;

        [ThreadStatic]
        private static FontDescriptor _ScreenSystemFont;

        #region PrivateStorage

        
        /// <summary>
        /// One collection for every thread. LoadFontForGDI adds to it and searches its families
        /// while holding a lock on it.
        /// </summary>
        internal static readonly PrivateFontCollection PrivateFontCollectionInstance = new PrivateFontCollection();

        #endregion

        static GDICache()
        {
            Font f = Manager.ClientSystemInformation.MenuFont;

            DefaultFontName = f.Name;
            DefaultFontStyle = f.Style.ToString();
            // The size is written with the invariant culture so that GetFont's invariant
            // Convert.ToSingle reads it back. For example, 8.25 stays "8.25" and does not become
            // "8,25".
            DefaultFontSize = f.SizeInPoints.ToString(NumberFormatInfo.InvariantInfo);

            FontInfoMap = new Dictionary<FontInfo, FontInfo>();
        }

        /// <summary>
        /// Drops this thread's font map and used-private-font list so the next GetFont starts
        /// fresh. The pen, brush, format and path caches are kept.
        /// </summary>
        public static void ResetForThread()
        {
            FontMap = null;
            PrivateFontsUsed = null;
        }

        /// <summary>
        /// Returns a per-thread cached Font. It is built from a matching private font when one
        /// exists and from the installed family otherwise. Null arguments take the menu-font
        /// defaults. An invalid size throws from Convert.ToSingle, and the exception is logged and
        /// rethrown.
        /// </summary>
        public static Font GetFont(string name, string style, string size)
        {
            if (FontMap == null)
            {
                FontMap = new Dictionary<string, Font>();
            }

            Font font;
            try
            {
                if (name == null) name = DefaultFontName;
                if (style == null) style = DefaultFontStyle;
                if (size == null) size = DefaultFontSize;

                // The key is case-insensitive: name "X", style "Bold" and size "10.5" give
                // "x;bold;10.5". Sizes are compared as text, so "10" and "10.0" get separate
                // entries.
                string sKey = name + ";" + style + ";" + size;
                sKey = sKey.ToLower();
                if (FontMap.TryGetValue(sKey, out font))
                    return font;

                FontStyle st;
                // Parsing ignores case. A comma list such as "Bold, Italic" yields combined flags,
                // and a style that cannot be parsed leaves st at Regular (0).
                Enum.TryParse<FontStyle>(style, true, out st);

                float flSize = Convert.ToSingle(size, NumberFormatInfo.InvariantInfo);

                // Private-font matching needs the exact family text and the exact style. For
                // example, a request for Bold does not match a private font whose CSS made it
                // Bold|Italic.
                PrivateFont priFont = GetPrivateFont(name, st);
                if (priFont != null)
                    font = new Font(priFont.GDIFamily, flSize, st);
                else
                    font = new Font(name, flSize, st);


                // No lock is needed here because the map belongs to this thread alone.
                FontMap.Add(sKey, font);                                
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("GDICache " + ex.ToString());
                throw;
            }
            finally
            {
                
            }
            
            return font;
        }

        /// <summary>
        /// Finds the first PrivateFont in PrivateFont.List that matches family and style, and makes
        /// sure it is loaded for GDI. On its first use on a thread, the font is added to a copy of
        /// PrivateFontsUsed and the copy is reassigned, so anyone holding the old list never sees
        /// it change. Later uses on the same thread return at Contains.
        /// </summary>
        private static PrivateFont GetPrivateFont(string familyName,FontStyle st)
        {
            foreach (PrivateFont pf in PrivateFont.List)
            {
                if(pf.Matches(familyName, st))
                {
                    List<PrivateFont> lst = PrivateFontsUsed;

                    if(lst != null)
                    {
                        if(lst.Contains(pf))
                            return pf;
                        lst = new List<PrivateFont>(PrivateFontsUsed);
                    }
                    else
                    {
                        lst = new List<PrivateFont>();
                    }
                    
                    lst.Add(pf);
                    // LoadFontForGDI returns at once when the family was already loaded, whichever
                    // thread loaded it.
                    pf.LoadFontForGDI();
                    PrivateFontsUsed = lst;
                    return pf;
                }
            }
            return null;
        }

        private static void _DequeueOldestFont()
        {
        }

        /// <summary>
        /// Returns the shared FontInfo equal to the requested one and calls Calculate only for the
        /// first such instance. Calculate runs inside the lock, so concurrent threads wait for it.
        /// A lookup instance is discarded when an equal one already exists.
        /// </summary>
        public static FontInfo GetFontInfo(string family, string style, string size, DrawContext dc)
        {
            if(FontInfoMap == null)
                return null;

            FontInfo fi = new FontInfo(family, style, size, dc);

            FontInfo fiNew;

            lock (FontInfoMap)
            {
                if (!FontInfoMap.TryGetValue(fi, out fiNew))
                {
                    fi.Calculate(dc);
                    FontInfoMap.Add(fi, fi);
                    fiNew = fi;
                }
            }

            return fiNew;
        }

        internal static Font GetFont(Font font, float size)
        {
            // Style.ToString gives names like "Bold, Italic", which GetFont parses back. The size
            // goes through invariant text so it reaches the same cache key as callers passing
            // strings.
            return GetFont(font.Name, font.Style.ToString(), size.ToString(NumberFormatInfo.InvariantInfo));
        }

        #endregion

        #region PenCache

        /// <summary>
        /// Returns null for Color.Empty; otherwise one cached Pen per color per thread. Color
        /// equality also compares the known-color name, so Color.Red and the same ARGB built with
        /// FromArgb get separate pens.
        /// </summary>
        public static Pen GetPen(Color color)
        {
            if (color.IsEmpty)
                return null;

            if(PenMap == null)
                PenMap = new Hashtable();

            Pen pen = (Pen)PenMap[color];

            if(pen == null)
            {
                pen = new Pen(color);
                PenMap.Add(color, pen);
            }

            return pen;
        }

        #endregion

        #region BrushCache

        /// <summary>
        /// Unlike GetPen, there is no Empty check: Color.Empty gets its own SolidBrush, whose alpha
        /// of 0 paints nothing.
        /// </summary>
        public static Brush GetBrush(Color color)
        {
            if(BrushMap == null)
                BrushMap = new Hashtable();

            Brush br = (Brush)BrushMap[color];

            if(br == null)
            {
                br = new SolidBrush(color);
                BrushMap.Add(color, br);
            }

            return br;
        }

        #endregion

        #region StringFormats

        /// <summary>
        /// Builds one StringFormat per flag combination and caches it per thread. For example,
        /// Center|Middle|NoWrap (0x52) gives centered alignment on both axes with wrapping off.
        /// </summary>
        public static StringFormat GetStringFormat(StringFormatTypes fmt)
        {
            if(StringFormats == null)
                StringFormats = new Hashtable();

            StringFormat sfmt = (StringFormat)StringFormats[fmt];

            if(sfmt == null)
            {
                // Copying GenericTypographic keeps its tight measuring but also its NoClip flag.
                // That is why the NoClip branch below clears the flag explicitly when the bit is
                // absent.
                sfmt = new StringFormat(StringFormat.GenericTypographic);
                
                // Set Horizontal Alignment
                switch(fmt & StringFormatTypes.HorizontalMask)
                {
                    case StringFormatTypes.Left:
                        sfmt.Alignment = StringAlignment.Near;
                        break;
                    case StringFormatTypes.Center:
                        sfmt.Alignment = StringAlignment.Center;
                        break;
                    case StringFormatTypes.Right:
                        sfmt.Alignment = StringAlignment.Far;
                        break;
                }

                // Set Vertical Alignment
                switch(fmt & StringFormatTypes.VerticalMask)
                {
                    case StringFormatTypes.Top:
                        sfmt.LineAlignment = StringAlignment.Near;
                        break;
                    case StringFormatTypes.Middle:
                        sfmt.LineAlignment = StringAlignment.Center;
                        break;
                    case StringFormatTypes.Bottom:
                        sfmt.LineAlignment = StringAlignment.Far;
                        break;
                }

                // Set other bits
                if ((fmt & StringFormatTypes.NoWrap) == StringFormatTypes.NoWrap)
                    sfmt.FormatFlags |= StringFormatFlags.NoWrap;

                if((fmt & StringFormatTypes.NoClip) == StringFormatTypes.NoClip)
                    sfmt.FormatFlags |= StringFormatFlags.NoClip;
                else
                    sfmt.FormatFlags &= ~StringFormatFlags.NoClip;

                sfmt.FormatFlags &= ~StringFormatFlags.NoFontFallback; //Erlaubt die Verwendung anderer Schriftarten als die ausgewaehlte falls es Zeichen mit der Schriftart nicht gibt 

                StringFormats[fmt] = sfmt;
            }

            return sfmt;
        }

        #endregion

        #region GraphicsPaths

        /// <summary>
        /// Returns a per-thread cached rounded-rectangle path. Every caller with equal arguments
        /// gets the same GraphicsPath object, so it must not be changed or disposed.
        /// </summary>
        public static GraphicsPath GetGraphicsPath(Rectangle rect, Rounding rounding)
        {
            if(GraphicsPathCache == null)
                GraphicsPathCache = new Hashtable();

            GraphicsPathKey gpk = new GraphicsPathKey(rect, rounding);
            GraphicsPath gp = (GraphicsPath)GraphicsPathCache[gpk];

            if(gp == null)
            {
                gp = RoundRect(rect, rounding);
                GraphicsPathCache.Add(gpk, gp);
            }

            return gp;
        }

        /// <summary>
        /// Traces a closed figure clockwise from the top-left corner. Each rounding value is the
        /// width and height of its corner's arc box, so it acts as a diameter. GraphicsPath joins
        /// each segment to the next with a straight line, which supplies the edges between arcs.
        /// Example: rect (0,0,100,50) with all corners 10 gives 10 by 10 arcs at (0,0), (90,0),
        /// (90,40) and (0,40). Returns null for an empty rounding.
        /// </summary>
        public static GraphicsPath RoundRect(Rectangle rect, Rounding rounds)
        {
            if(rounds.IsEmpty)
                return null;

            GraphicsPath gp = new GraphicsPath();
            gp.StartFigure();

            int t = rect.Top;
            int l = rect.Left;
            int r = rect.Right;
            int b = rect.Bottom;
            int tl = rounds.TopLeft;
            int tr = rounds.TopRight;
            int bl = rounds.BottomLeft;
            int br = rounds.BottomRight;

            // A square corner becomes a line along the top edge that ends where the top-right arc,
            // if any, begins.
            if(tl == 0)
                gp.AddLine(l, t, r - tr, t);
            else
                gp.AddArc(l, t, tl, tl, 180, 90);

            if(tr == 0)
                gp.AddLine(r, t, r, b - br);
            else
                gp.AddArc(r - tr, t, tr, tr, 270, 90);

            if(br == 0)
                gp.AddLine(r, b, l + bl, b);
            else
                gp.AddArc(r - br, b - br, br, br, 0, 90);
            
            if(bl == 0)
                gp.AddLine(l, b, l, t + tl);
            else
                gp.AddArc(l, b - bl, bl, bl, 90, 90);
            
            // Closing the figure draws the last edge back to the start point.
            gp.CloseFigure();

            return gp;
        }

        #endregion

        public static Size ScreenResolution
        {
            get
            {
                return _ScreenResolution;
            }
            set
            {
                _ScreenResolution = value;
            }
        }

        public static FontDescriptor ScreenSystemFont
        {
            get
            {
                return _ScreenSystemFont;
            }
            set
            {
                _ScreenSystemFont = value;
            }
        }

        /// <summary>
        /// Loads private fonts from one zip file or from every file in a directory. Relative paths
        /// are resolved against the executable's directory. Null or empty input does nothing, and a
        /// missing path is only logged.
        /// </summary>
        public static void LoadFonts(string fontPath)
        {
            Debug.WriteLine("gdicache loadfonts:" + fontPath);
            
            if (string.IsNullOrEmpty(fontPath))
                return;

            if (!Path.IsPathRooted(fontPath))
                fontPath = Path.Combine(Manager.Application.ExeDirectory, fontPath);

            fontPath = Path.GetFullPath(fontPath);

            if (File.Exists(fontPath))
            {
                LoadPrivateFont(fontPath);
            }
            else if (Directory.Exists(fontPath))
            {
                Debug.WriteLine("load fonts from directoy " + fontPath);
                List<string> l = Directory.GetFiles(fontPath).ToList();
                // Sorting fixes the load order. This matters because PrivateFont.Load keeps the
                // first PrivateFont created for a base name and the first bytes seen for a
                // duplicate entry name.
                l.Sort();

                foreach (string f in l)
                    LoadPrivateFont(f);
            }
            else
                Debug.WriteLine("font path or file not found: " + fontPath);
        }

        /// <summary>
        /// Only .zip files are loaded; all other extensions are ignored.
        /// </summary>
        private static void LoadPrivateFont(string file)
        {
            string ext = Path.GetExtension(file).ToLower();
            switch (ext)
            {
                case ".zip":
                    PrivateFont.Load(file);
                    break;
            }
        }

        /// <summary>
        /// Serves one private-font file. The base name picks the PrivateFont, and the full path
        /// must equal the zip entry name: "fonts/x.woff" selects font "x" and its entry
        /// "fonts/x.woff". Returns null when either lookup fails.
        /// </summary>
        internal static ALBELOR.Net.IMimeStreamContent GetFontContent(string filePath)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);

            foreach (PrivateFont pf in PrivateFont.List)
                if (pf.FileName == fileName)
                    return pf.GetContent(filePath);
                
            return null;
        }
    
    }

/// <summary>
/// One font made of the zip entries that share a base name: font binaries plus an optional CSS. It
/// holds the family, style and weight read from that CSS and, once loaded, the GDI+ FontFamily.
/// </summary>
public class PrivateFont
    {
        /// <summary>
        /// One zip entry's bytes. They are served as MIME content and, for the .ttf, registered
        /// with GDI and GDI+.
        /// </summary>
        public class FontFile : ALBELOR.Net.IMimeStreamContent, IDisposable
        {
            public string FileName;
            byte[] _Bytes;

            [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true)]
            private static extern IntPtr AddFontMemResourceEx(byte[] pbFont,int cbFont, IntPtr pdv, out uint pcFonts);

            [System.Runtime.InteropServices.DllImport("gdi32.dll", ExactSpelling = true)]
            internal static extern bool RemoveFontMemResourceEx(IntPtr fh);

            private string _MimeType;

            public FontFile(string name, byte[] bytes)
            {
                FileName = name;
                _Bytes = bytes;
                _MimeType = ALBELOR.Net.MimeTypeMapper.GetMimeType(name);
            }

            /// <summary>
            /// Each read returns a new read-only stream over the same bytes, so callers keep
            /// separate positions.
            /// </summary>
            public Stream Stream
            {
                get { return new MemoryStream(_Bytes,false); }
            }
            public void StreamTo(Stream stream)
            {
                Stream.CopyTo(stream);
            }

            public string MimeType
            {
                get { return _MimeType; }
            }

            public byte[] Bytes { get { return _Bytes; } }

            /// <summary>
            /// Font content is marked as never expiring.
            /// </summary>
            public DateTime Expires { get { return DateTime.MaxValue; } }
          

            public string SaveAsName { get { return FileName; } }
            public bool ShowInBrowser { get { return false; } }
            public bool SetContentDisposition { get { return false; } }

            private IntPtr _NativeHandle;
            private IntPtr _FontBytes;
            /// <summary>
            /// First registers the bytes with GDI as a process-private font resource, throwing when
            /// GDI refuses them. It then copies them into co-task memory, because AddMemoryFont
            /// takes a pointer to unmanaged memory.
            /// </summary>
            internal void LoadFromMemory(PrivateFontCollection pfc)
            {
                int l = _Bytes.Length;
                uint cFonts;
                _NativeHandle = AddFontMemResourceEx(_Bytes, l, new IntPtr(0), out cFonts);
                if(_NativeHandle == IntPtr.Zero)
                    throw new System.Exception("cannot add possible corrupt font resource for " + FileName);

                IntPtr fontBytes = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(l);
                System.Runtime.InteropServices.Marshal.Copy(_Bytes, 0, fontBytes, l);
                pfc.AddMemoryFont(fontBytes, l);
            }

            /// <summary>
            /// Frees whichever unmanaged buffer and GDI handle are recorded and zeroes them. A
            /// second call, such as the finalizer's after an explicit Dispose, then does nothing.
            /// </summary>
            public void Dispose()
            {
                if(_FontBytes != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(_FontBytes);
                    _FontBytes = IntPtr.Zero;
                }
                if(_NativeHandle != IntPtr.Zero)
                {
                    RemoveFontMemResourceEx(_NativeHandle);
                    _NativeHandle = IntPtr.Zero;
                }
            }
            ~FontFile()
            {
                Dispose();
            }
        }


        /// <summary>
        /// Base name of the zip entries. It is the key that groups entries and the name
        /// GetFontContent matches.
        /// </summary>
        public string FileName;
        Dictionary<string, PrivateFont.FontFile> Files = new Dictionary<string,FontFile>();

        /// <summary>
        /// LoadedFiles and List are shared by every thread, and Load changes them only under _Lock.
        /// </summary>
        static HashSet<string> LoadedFiles = new HashSet<string>();
        public static List<PrivateFont> List = new List<PrivateFont>();
        static object _Lock = new object();

        /// <summary>
        /// Loads one font zip, at most once per path. Each entry joins the PrivateFont named by its
        /// base name, which is created on first sight. So "x.ttf", "x.woff" and "x.css" form one
        /// font, even across zips. A .css entry sets that font's family, style and weight.
        /// </summary>
        public static void Load(string path)
        {
            lock(_Lock)
            {
                // On platforms whose separator is '/', the path is kept as is. Elsewhere it is
                // lowercased, so spellings that differ only in case count as one path.
                string s = ((System.IO.Path.DirectorySeparatorChar == '/') ? path : path.ToLower());
                // The path is recorded before any entry is read. If an entry throws, the entries
                // added so far stay, and a later Load of the same path returns here.
                if(!LoadedFiles.Add(s))
                {
                    Debug.WriteLine("font from " + path + " already loaded");
                    return;
                }

                Debug.WriteLine("load font from " + path);

                //Zipstream loads whole zip file into memory at ones since sometimes files are corrupted. stremas are unable to detect crcs.
                ZipFile zip = new ZipFile(path);
                foreach (ZipEntry ze in zip)
                {
                    string name = ze.Name;
                    string fileName = Path.GetFileNameWithoutExtension(name);
                    PrivateFont pf = List.FirstOrDefault((e) => e.FileName == fileName);

                    if (pf == null)
                    {
                        pf = new PrivateFont();
                        pf.FileName = fileName;
                        List.Add(pf);
                    }

                    using (Stream fs = zip.GetInputStream(ze))
                    {
                        int l = (int)ze.Size;
                        byte[] b = new byte[l];
                        fs.Read(b, 0, l);

                        FontFile fe = pf.AddFile(name, b);

                        string ext = Path.GetExtension(name).ToLower();
                        switch (ext)
                        {
                            case ".css":
                                string bom = HexBytes(b, 3);
                                // Rejects the UTF-16 (FE FF, FF FE) and UTF-8 (EF BB BF) byte
                                // order marks. The throw ends the whole Load.
                                if (bom.StartsWith("FEFF") || bom.StartsWith("FFFE") || bom.StartsWith("EFBBBF"))
                                    throw new System.Exception("bom not allowed in " + name + " inside " + path);

                                pf.SetCSS(System.Text.Encoding.UTF8.GetString(b));
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upper-case hex of the first count bytes, or fewer if the array is shorter. For example,
        /// bytes EF BB BF 7B with count 3 give "EFBBBF".
        /// </summary>
        private static string HexBytes(byte[] bytes, int count)
        {
            int l = bytes.Length;
            if(count > l)
                count = l;
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < count; i++)
                sb.Append(bytes[i].ToString("X2"));
            return sb.ToString();
        }


        public string CSS;
        private string _FamilyName;
        private string _Style;
        private string _Weight;
        private FontStyle _FontStyle;

        /// <summary>
        /// Reads the value after the first "prop:" in CSS, with no space allowed before the colon,
        /// up to the next ';'. The value is trimmed and one pair of surrounding quotes is removed:
        /// "font-family: 'My Font';" gives "My Font". A missing property returns defaultVal, or
        /// throws with the first 100 characters of the CSS when no default is given.
        /// </summary>
        private string GetCSSValue(string prop, string defaultVal = null)
        {
            prop = prop + ":";
            int i1 = CSS.IndexOf(prop);
            if(i1 < 0)
            {
                if(defaultVal == null)
                    throw new System.Exception("cannot find " + prop + " in CSS " + CSS.Substring(0, Math.Min(100, CSS.Length)));
                return defaultVal;
            }
            i1 = i1 + prop.Length;
            int i2 = CSS.IndexOf(';', i1);
            string s = CSS.Substring(i1,i2-i1).Trim();
            if(s.StartsWith("\'") || s.StartsWith("\""))
                s = s.Substring(1, s.Length - 2);
            
            return s;
        }

        public const string UrlPrefix = "url('";
        private const string FontUrlBasePathForCSSInFontZipFile = "fonts/";

        /// <summary>
        /// Rewrites url('fonts/ to url('/fonts/ so the CSS refers to files by rooted path, then
        /// derives the GDI+ style. Italic is set when font-style contains "italic", so "oblique"
        /// stays Regular. Bold is set when the numeric weight exceeds 500, e.g. "bold" (700) or
        /// "600", but not "500".
        /// </summary>
        private void SetCSS(string css)
        {
            CSS = css.Replace(UrlPrefix + FontUrlBasePathForCSSInFontZipFile, UrlPrefix + "/fonts/");
            _FamilyName = GetCSSValue("font-family");
            _Style = GetCSSValue("font-style", "normal");
            _Weight = GetCSSValue("font-weight", "normal");

            _FontStyle = FontStyle.Regular;
            if(_Style.IndexOf("italic", StringComparison.InvariantCultureIgnoreCase) >= 0)
                _FontStyle = FontStyle.Italic;

            // Named weights map to the CSS numeric scale. Anything else must parse as an integer,
            // or it falls back to 400 with a log line.
            int w;
            switch (_Weight.ToLower())
            {
                case "thin":
                case "hairline":
                    w = 100;
                    break;
                case "extra light":
                case "ultra light":
                    w = 200;
                    break;
                case "light":
                    w = 300;
                    break;
                case "normal":
                    w = 400;
                    break;
                case "medum":
                    w = 500;
                    break;
                case "semi bold":
                case "demi bold":
                    w = 600;
                    break;
                case "bold":
                    w = 700;
                    break;
                case "extra bold":
                case "ultra bold":
                    w = 800;
                    break;
                case "heavy":
                case "black":
                    w = 900;
                    break;
                default:
                    if(!int.TryParse(_Weight, out w))
                    {
                        w = 400;
                        Debug.WriteLine("unknown font weight in css: " + _Weight);
                    }
                    break;
            }

            if (w > 500)
            {
                _FontStyle |= FontStyle.Bold;
            }
        }

        private byte[] GetBytes(string fileName)
        {
            return GetContent(fileName).Bytes;
        }

        internal ALBELOR.Net.IMimeStreamContent GetContent(string fileName)
        {
            FontFile fe = null;
            Files.TryGetValue(fileName, out fe);
            return fe;
        }

        /// <summary>
        /// Adds the entry under its full name. A duplicate name keeps the first bytes, logs a line
        /// and returns the existing file.
        /// </summary>
        private FontFile AddFile(string name, byte[] bytes)
        {
            FontFile fe;
            if(!Files.TryGetValue(name, out fe))
            {
                fe = new FontFile(name, bytes);
                if(!Files.ContainsKey(name))
                    Files.Add(name, fe);
            }
            else
            {
                Debug.WriteLine("duplicate entry for fontfile " + name);
            }

            return fe;
        }

        public static void SplitCSS(string file)
        {
            string dir = Path.GetDirectoryName(file);
            string[] l = File.ReadAllLines(file);
            StringBuilder sb = null;
            string fontName = null;
            Action write = () =>
            {
                if (fontName != null)
                    File.WriteAllText(Path.Combine(dir, fontName + ".css"), sb.ToString());
            };
            string s1 = null;
            foreach (string s in l)
            {
                if (s.Contains("@font-face"))
                {
                    write();
                    fontName = null;
                    sb = null;
                }
                else if (s.StartsWith("/*"))
                {
                    continue;
                }

                if (fontName == null)
                {
                    // "../fonts/" is tried before "/fonts/" because the shorter prefix also occurs
                    // inside the longer one; replacing "/fonts/" there would leave "..fonts/".
                    // Example: "src: url('../fonts/abc.woff2')" sets fontName to "abc" and becomes
                    // "url('fonts/abc.woff2')".
                    s1 = "../fonts/";
                    int i1 = s.IndexOf(s1);
                    if (i1 < 0)
                    {
                        s1 = "/fonts/";
                        i1 = s.IndexOf(s1);
                    }
                    if (i1 < 0)
                    {
                        s1 = FontUrlBasePathForCSSInFontZipFile;
                        i1 = s.IndexOf(s1);
                    }

                    if (i1 >= 0)
                    {
                        i1 += s1.Length;
                        int i2 = s.IndexOf('.', i1);
                        fontName = s.Substring(i1, i2 - i1);
                    }
                }

                string ss = s;
                // s1 keeps the prefix found for this block, so later lines of the block get the
                // same rewrite.
                if (s1 != null && s1 != FontUrlBasePathForCSSInFontZipFile)
                    ss = s.Replace(s1, FontUrlBasePathForCSSInFontZipFile);

                if (sb == null)
                    sb = new StringBuilder();

                sb.AppendLine(ss);
            }

            write();
        }

        /// <summary>
        /// Both overloads need the exact style and a case-sensitive ordinal family match, whereas
        /// LoadFontForGDI's family search ignores case.
        /// </summary>
        internal bool Matches(string familyName, FontStyle style)
        {
            return familyName == _FamilyName && style == _FontStyle;
        }

        internal bool Matches(FontFamily family, FontStyle style)
        {
            return family.Name == _FamilyName && style == _FontStyle;
        }

        public override string ToString()
        {
            return "PrivateFont " + FileName;
        }


        public FontFamily GDIFamily;

        private object LockObject = new object();

        /// <summary>
        /// Loads the first .ttf entry the Files dictionary enumerates into GDI and the shared
        /// PrivateFontCollection, then stores the family named in the CSS. The instance lock makes
        /// this happen once per font. It throws when there is no .ttf entry. Any later failure is
        /// logged and swallowed, leaving GDIFamily null so the next call tries again.
        /// </summary>
        internal void LoadFontForGDI()
        {
            lock(LockObject)
            {
                if(GDIFamily != null)
                    return;

                FontFile fe = Files.FirstOrDefault((f) => string.Compare(Path.GetExtension(f.Value.FileName), ".ttf", true) == 0).Value;
                if(fe == null)
                    throw new System.Exception("no ttf file found for " + this);

                Debug.WriteLine("load private font " + fe.FileName + " from " + this);

                try
                {
                    PrivateFontCollection pfc = GDICache.PrivateFontCollectionInstance;
                    // Locking the collection serialises loads of different fonts, so Families is
                    // read right after this font was added.
                    lock (pfc)
                    {
                        fe.LoadFromMemory(pfc);
                        FontFamily ff = pfc.Families.FirstOrDefault((f) => string.Compare(f.Name, _FamilyName, true) == 0);
                        if (ff == null)
                           throw new System.Exception("cannot find family with name " + _FamilyName + " after loading private font " + fe.FileName);
                        GDIFamily = ff;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.WriteLine("error loading font " + fe.FileName + ": " + e.Message);
                }
            }
        }

    }
}
