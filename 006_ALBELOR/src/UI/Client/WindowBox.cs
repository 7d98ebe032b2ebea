/*
 * Embeds a window from another process into the business screen, or tracks it as an overlay, and
 * exposes it through the IUserControl members Visible, Active, Rectangle and Parent. In normal
 * mode, setting Parent for the first time creates a WindowContainer that reparents the window and
 * keeps it positioned. In overlay mode, no container is made, and the window itself is shown,
 * hidden and moved in screen coordinates relative to AppWindow. Setting WindowHandle resets the
 * overlay move cache. In normal mode it also restores and hides the window before the container
 * takes it over. Static helpers enumerate top-level windows, read window text and owners, and
 * change or check style bits.
 */
using ALBELOR.Sys;
using ALBELOR.UI.Elements;
using ALBELOR.UI.Client.Win;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ALBELOR.UI.Client
{
    ///業務画面のアプリ単位のパネル。
    /// 通常は子ウィンドウをコンテナで包んで表示するが、
    /// オーバーレイモードではオーバーレイウィンドウを使い
    /// アプリのメインウィンドウの位置に合わせて移動する。
	public class WindowBox : IUserControl, IDisposable {

        // オーバーレイモードでなければ、Containerを作成してウィンドウを包む。
        private bool _Overlay;
        /// <summary>
        /// Read-only, so the mode is fixed when the object is built; the parameterless constructor
        /// leaves it false.
        /// </summary>
        public bool Overlay { get { return _Overlay; } }

        // Containerを作成しなかった場合は、この四角に自分のウィンドウを
        // 移動しようとする。
        private Rectangle _LastRequestedRect;

        // 移動した結果。
        private Rectangle _LastResultRect;

        /// <summary>
        /// Character capacity of the buffers used by GetWindowText and GetWindowClassName, passed
        /// to the Win32 call as its maximum length.
        /// </summary>
        private const int MaxWindowStringLength = 200;

        /// <summary>
        /// Every instance registers itself in the static ObjectList here, and Dispose takes it out
        /// again.
        /// </summary>
        public WindowBox() {
            ObjectList.Add(this);
        }
     
        public WindowBox(bool overlay) : this() {
            _Overlay = overlay;
        }

        private bool _Visible = false;

        // UIの表示非表示を切り替える。
        // オーバーレイを表示したときはオーバーレイを移動する。
        public bool Visible
        {
            get { return _Visible; }
            // The container and the overlay window are updated only when the value actually
            // changes. However, the position check on the container runs on every assignment while
            // visible, so setting true again re-checks the embedded window's position.
            set {
                System.Diagnostics.Debug.WriteLine("windowbox " + GetHashCode().ToString() + " " + WindowHandle.GetInfo() + " visible " + _Visible.ToString() + "->" + value.ToString());
                if (_Visible != value) {
                    _Visible = value;

                    if (_Container != null)
                        _Container.Visible = _Visible;

                    // The overlay window is shown or hidden here, since it has no container.
                    if (Overlay) {

                        System.Diagnostics.Debug.WriteLine("set overlay window " + WindowHandle.GetInfo() + " visible " + _Visible.ToString());
                        // An overlay is moved only when it becomes visible; hiding it leaves its
                        // last position untouched.
                        WinApi.SetWindowVisible(WindowHandle, _Visible);
                            
                        // オーバーレイウィンドウの移動
                        if (_Visible)
                            MoveOverlay();
					}
                }

                // 表示中は管理下のウィンドウの位置をチェックしておく
                if (_Container != null && _Visible)
                    _Container.MoveManagedChildToRightPosition("checkpos");
            }
        }

        // オーバーレイをwindowboxのrectangleに基づいて移動する
        private void MoveOverlay() {

            // 現在の位置を取得する
            Rectangle oldrect = WinApi.GetWindowRect(WindowHandle);
            // _Rectangle is relative to AppWindow, so AppWindow's screen location is added to it;
            // for example (10,20,300,200) with the app at (100,50) becomes screen rect
            // (110,70,300,200).
            Rectangle newrect = _Rectangle;
            Point p = AppWindow.ScreenLocation;
            newrect.X += p.X;
            newrect.Y += p.Y;

            System.Diagnostics.Debug.WriteLine("move overlay " + WindowHandle.GetInfo() + " from:" + oldrect.ToString() + " to:" + newrect.ToString() + " lastreq:" + _LastRequestedRect.ToString() + " lastresult:" + _LastResultRect.ToString());

            // The move is skipped when the target equals the last request, so repeated calls cost
            // nothing. The WindowHandle setter empties _LastRequestedRect so that a new window is
            // always moved once. If the window lands elsewhere, this is only logged and not
            // retried.
            if (newrect != _LastRequestedRect) {
                _LastRequestedRect = newrect;
                WinApi.MoveWindow(WindowHandle, newrect.X, newrect.Y, newrect.Width, newrect.Height, true);
                _LastResultRect = WinApi.GetWindowRect(WindowHandle);
                System.Diagnostics.Debug.WriteLine("  resulting screen rect for " + WindowHandle.GetInfo() + ":" + _LastResultRect.ToString());
                if (_LastResultRect != newrect)
                    System.Diagnostics.Debug.WriteLine("  *** problem moving window, final position not reached");
            } 
        }

        /// <summary>
        /// Stored and logged only; nothing else in this class reacts to it.
        /// </summary>
        private bool _Active;

        public bool Active
        {
            get { return _Active; }
            set {
                System.Diagnostics.Debug.WriteLine("windowbox " + GetHashCode().ToString() + " active " + _Active.ToString() + "->" + value.ToString());
                _Active = value;
            }
        }

        private IntPtr _WindowHandle;

        public IntPtr WindowHandle

        {
            get
            {
                return _WindowHandle;
            }
            set
            {
                System.Diagnostics.Debug.WriteLine("windowbox " + GetHashCode().ToString() + " set window handle " + _WindowHandle.GetInfo() + "->" + value.GetInfo());

                // A different window replacing a non-zero one hides the old window first, so it
                // does not stay visible at its last position.
                if (_WindowHandle != value && (IntPtr)_WindowHandle != IntPtr.Zero)
                    WinApi.HideWindow(_WindowHandle);

                _WindowHandle = value;

                // Clearing the last requested rectangle forces the next Rectangle assignment to
                // count as a change for the overlay move.
                _LastRequestedRect = Rectangle.Empty;

                // Containerを作らなかった場合は確実にオーバーレイウィンドウ
                // なのでwindowsのスタイル処理はする必要がない
                if (!Overlay) {
                    // The window is restored from maximized or minimized and hidden first. Only
                    // then does the container reparent it and show it again. If no container
                    // exists yet, the Parent setter later creates one with this handle.
                    SetWindowStyle(WindowHandle);

                    if (_Container != null)
                        _Container.ManagedHandle = WindowHandle;
                }
            }
        }

        private WindowContainer _Container;

        public virtual WindowContainer Container { 
            get { return _Container; }
            set { _Container = value;  }
        }

        private IClientControlContainer _Parent = null;

        public IClientControlContainer Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                // In normal mode a container is built only on the first parent assignment;
                // assigning a different parent afterwards throws. The new container takes over the
                // current rectangle and visibility, so values set before Parent are not lost.
                if (_Parent != value) {
                    _Parent = value;
                    System.Diagnostics.Debug.WriteLine("windowbox " + GetHashCode().ToString() + " set parent " + _Parent.GetHashCode().ToString() + 
                                                         " for child handle " + WindowHandle.GetInfo() + " overlay:" + Overlay.ToString());

                    // オーバーレイモードじゃないなら、Containerを作成する
                    if (!Overlay) {
                        if (_Container != null)
                            throw new Exception("cannot reparent container for reparented windowbox");

                        if (_Container == null) {
                            // WindowContainer casts the parent to Form, so a non-Form parent fails
                            // here. If WindowHandle is still zero, the container holds no window
                            // until WindowHandle is set.
                            Container = new WindowContainer(WindowHandle, Parent);
                            _Container.Bounds = _Rectangle;
                            _Container.Visible = _Visible;
                        }
                    }
                }
            }
        }

        private Rectangle _Rectangle;

        // 子ウィンドウ（またはオーバーレイ）の位置を設定する。
        public virtual Rectangle Rectangle
        {
            get { return _Rectangle; }
            set {
                // The container bounds use the parent's client coordinates. The overlay is moved
                // only once a window handle exists, and MoveOverlay adds the screen offset itself.
                _Rectangle = value;
                if (_Container != null)
                    _Container.Bounds = _Rectangle;

                if (WindowHandle != IntPtr.Zero) {
                    if (Overlay)
                        MoveOverlay();
                }
            }
        }

        // 生成時に追加し、disposeタイミングでリストから外す
        public static List<WindowBox> ObjectList = new List<WindowBox>();

        // 廃棄は何故か二度呼ばれることがある。
        public virtual void Dispose() {
            // The membership check turns a second Dispose call into a no-op. Visible is cleared
            // before the container is disposed, which hides an overlay or the container itself.
            // Exceptions during removal are logged and swallowed.
            if (ObjectList.Contains(this)) {

                Visible = false;

                lock (ObjectList) {
                    try {
                        ObjectList.Remove(this);
                        if (_Container != null) {
                            System.Diagnostics.Debug.WriteLine("disposing windowcontainer " + GetHashCode() + " for handle " + WindowHandle.GetInfo());
                            _Container.Dispose();
                            _Container = null;
                        }
                    } catch (Exception ex) {
                        System.Diagnostics.Debug.WriteLine("error disposing WindowBox: " + ex.ToString());
                    }
                }
            }
        }

        // トップレベルのウィンドウを列挙する
        public static List<IntPtr> GetTopLevelWindows() {
            System.Diagnostics.Debug.WriteLine("get top level windows");
            List<IntPtr> handles = new List<IntPtr>();
            // The callback returns true to keep the enumeration going, so every top-level handle
            // is collected.
            WinApi.EnumWindows(delegate (IntPtr hwnd, int lparam) {
                handles.Add(hwnd);
                return true;
            }, 0);
            System.Diagnostics.Debug.WriteLine("top level window count: " + handles.Count.ToString());
            return handles;
        }

        // 指定したプロセスに結びつくトップレベルのウィンドウを列挙する
        public static List<IntPtr> GetTopLevelWindowsForProcess(Process process) {
            List<IntPtr> handles = GetTopLevelWindows();
            // Keeps only windows whose owning process id equals process.Id.
            handles = handles.FindAll(hwnd => ProcessHasWindow(process, hwnd));
            return handles;
        }

        // 指定したウィンドウのウィンドウテキストをStringで返す。
        public static string GetWindowText(IntPtr hwnd) {
            StringBuilder sb = new StringBuilder(MaxWindowStringLength);
            WinApi.GetWindowText(hwnd, sb, MaxWindowStringLength);
            return sb.ToString();
        }

        // 指定したウィンドウのクラス名をStringで返す。
        public static string GetWindowClassName(IntPtr hwnd) {
            StringBuilder sb = new StringBuilder(MaxWindowStringLength);
            WinApi.GetClassName(hwnd, sb, MaxWindowStringLength);
            return sb.ToString();
        }

        // プロセスがウィンドウのオーナーならトゥルー。
        public static bool ProcessHasWindow(Process process, IntPtr hwnd) {
            int pid = GetWindowProcessId(hwnd);
            return (pid == process.Id);
        }

        // ウィンドウのオーナーのプロセスIDを返す
        public static int GetWindowProcessId(IntPtr hwnd) {
            int pid = 0;
            WinApi.GetWindowThreadProcessId(hwnd, ref pid);
            return pid;
        }

        // ウィンドウスタイルのビットを変更し、反映されたかどうかを返す。
        public static bool ChangeWindowStyle(IntPtr handle, int index, WinApi.WindowStyles clearbits, WinApi.WindowStyles setbits) {
            WinApi.WindowStyles oldstyle = (WinApi.WindowStyles)WinApi.GetWindowLong(handle, index);
            // Clears, then sets; for example, old bits 1010 with clearbits 0010 and setbits 0001
            // give 1001. If a bit is in both masks, it ends up set.
            WinApi.WindowStyles newstyle = (oldstyle & ~clearbits) | setbits;
            WinApi.SetWindowLong(handle, index, (uint)newstyle);

            // 正しくできていない場合、ウィンドウ表示は変なことになる
            WinApi.WindowStyles effectivestyle = (WinApi.WindowStyles)WinApi.GetWindowLong(handle, index);
            // The style is read back because the window may not accept every bit. A mismatch is
            // logged and returned as false; nothing is undone.
            if (effectivestyle != newstyle)
                System.Diagnostics.Debug.WriteLine(String.Format("change window style problem on handle:{4} index:{3} oldstyle:{0:X8} newstyle:{2:X8} effective:{1:X8} ", oldstyle, newstyle, effectivestyle, index, handle.GetInfo()));
            return (effectivestyle == newstyle);
        }

        // 当該ウィンドウのプロセスに紐づくトップレベルのウィンドウを非表示にする。
        public static void HideTopLevelWindowsOfProcess(IntPtr handle) {
            // The process is found from the given handle, and then every top-level window in the
            // system is checked against it.
            int pid = WindowBox.GetWindowProcessId(handle);
            List<IntPtr> windows = GetTopLevelWindows();
            windows.ForEach(hwnd => HideTopLevelWindow(hwnd, pid));
        }

        // 当該ウィンドウが指定したプロセスのものであれば非表示にする。
        private static void HideTopLevelWindow(IntPtr hwnd, int wantedpid) {
            if (GetWindowProcessId(hwnd) != wantedpid)
                return;

            // 子ウィンドウはスキップ
            WinApi.WindowStyles style = (WinApi.WindowStyles)WinApi.GetWindowLong(hwnd, WinApi.GWL_STYLE);
            // Windows carrying WS_CHILD are left visible; only the other windows of the process
            // are hidden.
            if (((int)style & (int)WinApi.WindowStyles.WS_CHILD) != 0)
                return;

            System.Diagnostics.Debug.WriteLine("hide top level window " + hwnd.GetInfo() + " for process " + wantedpid.ToString());
            WinApi.HideWindow(hwnd);
        }

        // 最大化または最小化されていたら、指定したコマンドでウィンドウを表示する
        private static void CheckMaximizedOrMinimized(IntPtr handle, WinApi.CmdShow cmdShow) {
            // The flag records that the window was found maximized or minimized, not that
            // restoring succeeded. Only then does it wait 200 ms and send the given show command.
            bool worked = false;
            if (WinApi.IsZoomed(handle)) {
                System.Diagnostics.Debug.WriteLine("window " + handle.GetInfo() + " is maximized, trying " + cmdShow.ToString());
                worked = true;
            } else if (WinApi.IsIconic(handle)) {
                System.Diagnostics.Debug.WriteLine("window " + handle.GetInfo() + " is minimized, trying " + cmdShow.ToString());
                worked = true;
            }

            if (worked) {
                Thread.Sleep(200);
                WinApi.ShowWindow(handle, cmdShow);
            }
        }
        
        // 最大化・最小化を解除した上で、ウィンドウを非表示にする。
        public static void SetWindowStyle(IntPtr handle) {
            // Changes no style bits itself. It tries five show commands in turn, and each only
            // runs while the window is still maximized or minimized, so later commands act only if
            // earlier ones did not restore it. Each attempt waits 200 ms. The finally block hides
            // the window even if a call throws.
            if (handle == IntPtr.Zero) 
                return;

            string handleinfo = handle.GetInfo();
            try {
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.SW_SHOWNOACTIVATE);      // 4
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.SW_SHOWNA);    // 8
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.SW_SHOW);    // 5
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.SW_NORMAL);    // 1
                CheckMaximizedOrMinimized(handle, WinApi.CmdShow.SW_RESTORE);       // 9

            } finally {
                WinApi.HideWindow(handle);
            }
        }
    }
}
