/*
 * Windows Forms front end of the client session. OnInit creates and shows the main window and the
 * stopped tooltip timer. Initialize rebuilds the window contents on the UI thread: an AppWindow
 * holding a Frame for the root element, a focus container, and a hidden text box. Mouse, wheel,
 * drag-drop and text-box events are converted to window client coordinates and passed to the base
 * Handle* methods or sent to the server as commands. Server messages set tooltips, the border
 * style and native painting. Run enters the WinForms message loop, and ShutDown ends it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using ALBELOR.UI.Client.Win;
using ALBELOR.UI.Manager;
using ALBELOR.Base.Script;
using ALBELOR.Base.Expr;
using ALBELOR.Base.Expr.Callable;
using ALBELOR.Base.Misc;
using ALBELOR.Sys;
using ALBELOR.Sys.IO;
using ALBELOR.Sound;
using ALBELOR.Drawing;
using ALBELOR.Drawing.Win;
using System.Windows.Forms;


namespace ALBELOR.UI.Client
{
    public partial class RUISession : ClientSession, IDisposable
    {
        /// <summary>
        /// Created on first use by the ClientSoundManager property and released by
        /// DisposeClientSoundManager, so each Initialize starts with no sound manager until one is
        /// needed again.
        /// </summary>
        private IClientSoundManager _ClientSoundManager;

        /// <summary>
        /// RootFrame is cast to Control to reach its Size, keeping the WinForms root control the
        /// same pixel size as the root element.
        /// </summary>
        protected override void AdjustRootFrameSize()
        {
            ((Control)RootFrame).Size = new Size(RootElement.Width, RootElement.Height);
        }

        /// <summary>
        /// Base initialization runs on the calling thread; the window rebuild then runs
        /// synchronously on the UI thread, so the new frame exists when Initialize returns.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            InvokeSynchronousOnUIThread(new Action(() =>
            {
                // Removes the previous root frame, so repeated Initialize calls do not stack
                // frames inside the window.
                if (AppWindow.Controls.Count > 0) AppWindow.Controls.Clear();
                DisposeClientSoundManager();
                CreateRootFrameAndFocusControls();
                // Called only after the new root frame and focus controls have been added.
                AppWindow.HandleLocationResize();
            }));
        }

        /// <summary>
        /// Blocks until the delegate has run on the UI thread. It throws if there is no window, and
        /// returns silently without running the delegate if the window is disposed. On the UI
        /// thread itself it calls the delegate directly.
        /// </summary>
        public override void InvokeSynchronousOnUIThread(Delegate invoker)
        {
            if (AppWindow == null) throw new Exception("cannot switch to ui thread because of missing appwindow");

            if (AppWindow.IsDisposed)
            {
                Debug.WriteLine("appwindow is disposed");
                return;
            }

            if (AppWindow.InvokeRequired)
            {
                try
                {
                    // The window can be disposed between the IsDisposed check and this call during
                    // shutdown; that exception is logged and swallowed.
                    AppWindow.Invoke(invoker);
                }
                catch (ObjectDisposedException)
                {
                    Debug.WriteLine("appwindow objectdisposed exception caught");
                }
            }
            else invoker.DynamicInvoke();
        }

        /// <summary>
        /// Never blocks a caller off the UI thread. On the UI thread, forceAsync makes a pool
        /// thread post the delegate, so it runs later from the message loop instead of inline.
        /// </summary>
        public override void InvokeAsynchronousOnUIThread(Delegate invoker, bool forceAsync = false)
        {
            if (AppWindow.InvokeRequired) AppWindow.BeginInvoke(invoker);
            else
            {
                if (forceAsync) ThreadPool.QueueUserWorkItem(_ => AppWindow.BeginInvoke(invoker));
                else invoker.DynamicInvoke();
            }
        }

        /// <summary>
        /// The RUI will be displayed in this window.
        /// </summary>
        public AppWindow AppWindow => (AppWindow)base.AppWindow;

        #region tooltips
        /// <summary>
        /// The element a client tooltip is displayed for.
        /// If no tooltip is visible this field is null.
        /// </summary>
        private RUIElement _TooltipElement = null;

        /// <summary>
        /// Show a tooltip only when the mouse has rested for at least this many milliseconds on the same loction.
        /// Use negative value to disable client side tooltip handling
        /// </summary>
        public int ShowToolTipLatency = 0;

        /// <summary>
        /// Timer to wait until a tooltip is shown,
        /// </summary>
        private System.Threading.Timer _ToolTipDelayTimer = null;
        #endregion


        #region mouse

        /// <summary>
        /// if parts of the applications hints double click we need to ignore the mouseup for this mouse down
        /// </summary>
        bool IgnoreNextMouseUp = false;
        #endregion


        #region keyboard

        KeysConverter _KeysConverter = new KeysConverter();
        List<Keys> KeyBuffer = new List<Keys>();

        #endregion


        #region RObject interface

        /// <summary>
        /// This constructor is called by the Invocation instance
        /// </summary>
        /// <param name="server">the address of the server</param>
        /// <param name="singleInstance">if true: only one client instance for a user is allowed at a time</param>
        public RUISession(string server = "*", bool singleInstance = true) : base(server, singleInstance, autoStart: true) { }

        /// <summary>
        /// Order matters: the window must exist before InitTooltip, and the timer must exist before
        /// mouse moves reach HandleToolTip.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            CreateWindow();
            InitTooltip();
        }
        #endregion


        #region windows methods
        /// <summary>
        /// EnableVisualStyles only affects controls created after it, so it comes before the window
        /// is constructed.
        /// </summary>
        protected void CreateWindow()
        {
            Application.EnableVisualStyles();

            var appWindow = new AppWindow(this);
            appWindow.WindowClosed += AppWindow_WindowClosed;
            appWindow.WindowClosing += AppWindow_WindowClosing;
            // The AppWindow property is a cast of base.AppWindow, so the lines below that use the
            // property depend on this assignment.
            base.AppWindow = appWindow;

            // Drag and Drop
            appWindow.AllowDrop = true;
            appWindow.DragDrop += appWindow_DragDrop;
            appWindow.DragEnter += appWindow_DragEnter;

            // DefaultWindowState is static and is Maximized unless changed before the window is
            // created.
            AppWindow.WindowState = DefaultWindowState;

            // The window is shown here already; Run shows it again and then enters the message
            // loop.
            AppWindow.Show();
        }
        

        /// <summary>
        /// Only file lists get the Copy effect; any other data gets None, so the cursor signals
        /// that the drop is refused.
        /// </summary>
        private void appWindow_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy;
            else e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Builds a path list from the dropped file array and sends it as one dropfiles command,
        /// after the mouse element has been set to the control under the drop point. Any exception
        /// is only logged.
        /// </summary>
        private void appWindow_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                Array data = (System.Array)e.Data.GetData(DataFormats.FileDrop);
                if (data != null)
                {
                    var files = new List<string>();

                    // get the path of dragged file
                    for (int i = 0; i < data.Length; i++)
                        files.Add(data.GetValue(i).ToString());

                    // An empty drop sends nothing.
                    if (files.Count == 0) { Debug.WriteLine("no files dropped"); return; }
                    Debug.WriteLine("drop file #" + files.Count.ToString() + " first:" + files[0]);

                    // get mouse position and find dropping 
                    Point mousePos = new Point(e.X, e.Y);
                    // DragEventArgs X and Y are screen coordinates, so they are converted to
                    // window client coordinates before the element is hit-tested.
                    mousePos = AppWindow.PointToClient(mousePos);
                    SetMousePositionAndElement(mousePos);

                    SendCommand(new Command("dropfiles", (object)files.ToArray()), false);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in DragDrop function: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the control tree AppWindow → Frame → WindowsClientControl → hidden TextBox. The
        /// frame and the container are hooked for mouse events; the text box only reports text
        /// changes.
        /// </summary>
        private void CreateRootFrameAndFocusControls()
        {
            var rootFrame = new Frame(this);
            rootFrame.Element = RootElement;
            Hook(rootFrame);
            AppWindow.Controls.Add(rootFrame);
            RootFrame = rootFrame;

            var focusContainer = new WindowsClientControl(this);
            Hook(focusContainer);
            rootFrame.Controls.Add(focusContainer);
            FocusContainer = focusContainer;

            var focusinput = new ALBELOR.UI.Client.Win.TextBox();
            // GetFocusControl looks controls up by "focus" + type, so "input", "password",
            // "multiline" and "drop" all resolve to this box.
            focusinput.Name = "focusinput"; // Control name is important for parent css matching.
            focusinput.BorderStyle = BorderStyle.None;
            focusinput.TabStop = false;
            focusinput.Visible = false;
            focusinput.TextChanged += TextBoxChanged;
            focusContainer.Controls.Add(focusinput);
        }

        /// <summary>
        /// Changes are skipped while the box's NotifyServer is false, and a null result from
        /// GetChangedText means there is nothing to send. Otherwise a TextChanged command carrying
        /// the text and offset is sent to the focused element's path.
        /// </summary>
        private void TextBoxChanged(object sender, EventArgs e)
        {
            var textBox = sender as ALBELOR.UI.Client.Win.TextBox;
            if (!textBox.NotifyServer) return;

            string text = GetChangedText(true, out var offset);
            if (text == null) return;

            var cmd = Command.TextChanged(text, offset);
            cmd.IdElement = FocusTarget.Path;

            if (Manager.Application.DebugClient) Debug.WriteLine("changedtext: " + Tools.ObjString(text));
            SendCommand(cmd, false);
        }

        private void AppWindow_WindowClosing(object sender, EventArgs e)
        {
            AppWindowClosing();
        }
        private void AppWindow_WindowClosed(object sender, EventArgs e)
        {
        }


        protected override void CloseAppWindow()
        {
            AppWindow.Close();
        }

        /// <summary>
        /// TabStop is cleared so the Tab key does not move Windows focus onto these controls.
        /// UnHook must remove exactly the same five handlers.
        /// </summary>
        private void Hook(Control control)
        {
            control.TabStop = false;
            control.MouseUp += OnMouseUp;
            control.MouseDown += OnMouseDown;
            control.MouseMove += OnMouseMove;
            control.MouseWheel += OnMouseWheel;
            control.DoubleClick += OnDoubleClick;
        }

        private void UnHook(Control control)
        {
            control.MouseUp -= OnMouseUp;
            control.MouseDown -= OnMouseDown;
            control.MouseMove -= OnMouseMove;
            control.MouseWheel -= OnMouseWheel;
            control.DoubleClick -= OnDoubleClick;
        }


        /// <summary>
        /// If the MouseWheel handler tells lower parent containers to handle the mouse wheel event
        /// we need to make sure the parent controls wont process the mouse wheel.
        /// </summary>
        /// <param name="e"></param>
        public static void MouseEventSetAsHandled(MouseEventArgs e)
        {
            // Only HandledMouseEventArgs has a Handled flag; other MouseEventArgs are left
            // unchanged.
            if (e is HandledMouseEventArgs hme)
                hme.Handled = true;
        }


        /// <summary>
        /// Control.MouseButtons reads the current global button state, not the state of a
        /// particular event.
        /// </summary>
        public override MouseButtonStates MouseButtonState => GetMouseButtonState(Control.MouseButtons);


        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            SetMousePosition(sender, e);
            MouseEventSetAsHandled(e);
            // One wheel notch is 120 units: a Delta of -240 gives -2. Smaller partial deltas from
            // high-resolution wheels truncate to 0.
            int wheelDelta = e.Delta / 120;
            HandleMouseWheel(wheelDelta);
        }

        private void InitTooltip()
        {
            TimerCallback callBack = new TimerCallback(ToolTipDelay_Elapsed);
            // A due time and period of -1 create the timer stopped; DelayToolTip arms it for a
            // single shot.
            _ToolTipDelayTimer = new System.Threading.Timer(callBack, null, -1, -1); // infinite delay and don't start
        }

        /// <summary>
        /// Runs on a thread-pool thread, not on the UI thread.
        /// </summary>
        private void ToolTipDelay_Elapsed(object state)
        {
            ShowTooltipForMouseElement();
        }

        private void HandleToolTip()
        {
            // Any value of zero or below, including the default 0, turns client tooltip handling
            // off.
            if (ShowToolTipLatency <= 0) return;

            // When a tooltip is showing and the mouse reaches another element, the new element's
            // tooltip is requested at once with no delay. The comparison is by reference.
            if (_TooltipElement != null && (object)MouseElement != (object)_TooltipElement)
            {
                ShowTooltipForMouseElement();
            }

            // With no tooltip showing, each move restarts the delay. For example, with a latency
            // of 500, the tooltip command is sent only after 500 ms without a move.
            if (_TooltipElement == null && MouseElement != null)
            {
                DelayToolTip(ShowToolTipLatency);
            }

        }

        /// <summary>
        /// Records the element before sending, so HandleToolTip treats it as showing until
        /// ResetTooltip clears it.
        /// </summary>
        private void ShowTooltipForMouseElement()
        {
            _TooltipElement = MouseElement;
            Debug.WriteLine("send tooltip command for " + MouseElement);
            SendCommand("tooltip", false);
        }

        private void DelayToolTip(int delay)
        {
            // Change restarts a pending countdown, so only the last move's delay fires.
            _ToolTipDelayTimer.Change(delay, -1);
        }

        /// <summary>
        /// WinForms raises MouseDown, DoubleClick and then MouseUp for the second click, so the
        /// flag makes that trailing MouseUp be dropped.
        /// </summary>
        private void OnDoubleClick(object sender, EventArgs e)
        {
            IgnoreNextMouseUp = true;
            HandleMouseDoubleClick(); // double click on server usually means going down to element
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            SetMousePosition(sender, e);
            HandleMouseMove();
            HandleToolTip();
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // The flag is consumed once; the following mouse up is handled normally.
            if (IgnoreNextMouseUp) // double click needs to ignore next mouse up
            {
                IgnoreNextMouseUp = false;
                return;
            }
            SetMousePosition(sender, e);
            HandleMouseUp(GetMouseButtonState(e.Button));
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            SetMousePosition(sender, e);
            HandleMouseDown(GetMouseButtonState(e.Button));
        }


        /// <summary>
        /// The location is relative to the sender, so it is mapped via screen coordinates to window
        /// client coordinates. This gives all nested controls one coordinate space. A sender that
        /// is not a Control is ignored.
        /// </summary>
        private void SetMousePosition(object sender, MouseEventArgs e)
        {
            var ctrl = sender as Control;
            if (ctrl == null) return;
            Point position = ctrl.PointToScreen(e.Location);
            position = AppWindow.PointToClient(position);
            SetMousePositionAndElement(position);
        }

        /// <summary>
        /// "password", "multiline" and "drop" become "input" with flags, so "password" yields
        /// focusinput as a single-line box masked with '●'. Other types are looked up as "focus" +
        /// type, and a name with no control gives null.
        /// </summary>
        protected override IClientControl GetFocusControl(string typ)
        {
            bool isPassword = false;
            bool isMultiLine = false;

            switch (typ)
            {
                case "password":
                    isPassword = true;
                    typ = "input";
                    break;
                case "multiline":
                    isMultiLine = true;
                    typ = "input";
                    break;
                case "drop":
                    typ = "input";
                    break;
            }

            var controlType = "focus" + typ;
            var ctrl = ((Control)FocusContainer).Controls[controlType];

            if (ctrl is ALBELOR.UI.Client.Win.TextBox inputBox)
            {
                inputBox.Multiline = isMultiLine;
                inputBox.WordWrap = isMultiLine;
                inputBox.ScrollBars = isMultiLine ? ScrollBars.Vertical : ScrollBars.None;
                // '\0' turns masking off.
                inputBox.PasswordChar = isPassword ? '●' : '\0';
            }

            return (IClientControl)(object)ctrl;
        }

        protected override void HandleMessage(Message msg)
        {
            // The base handles common messages first; the names below are handled only by this
            // Windows client, and unknown names are ignored here.
            base.HandleMessage(msg);

            switch (msg.Name)
            {
                case "settooltip":
                    SetTooltip(msg["tooltip"] as RUIElement);
                    break;
                case "resettooltip":
                    ResetTooltip();
                    break;
                case "setformborderstyle":
                    // Parsing ignores case, so "none" gives FormBorderStyle.None; a name that is
                    // not in the enum throws.
                    SetFormBorderStyle((FormBorderStyle)Enum.Parse(typeof(FormBorderStyle), msg["style"] as string, true));
                    break;
                case "enablenativepaint":
                    Debug.WriteLine("enable native painting");
                    var frame = RootFrame as ALBELOR.UI.Client.Win.Frame;
                    // Native painting is switched on only when the root frame is a Frame.
                    if (frame != null) frame.GDIMode = GDI.GDIMode.Native;
                    break;
            }
        }

        /// <summary>
        /// Does nothing if the style is unchanged. A maximized window is restored to Normal first
        /// and maximized again afterwards. A normal window gets its desktop bounds saved and
        /// written back if the style change moved or resized it.
        /// </summary>
        private void SetFormBorderStyle(FormBorderStyle formBorderStyle)
        {
            if (AppWindow.FormBorderStyle == formBorderStyle) return;
            bool isMaximized = AppWindow.WindowState == FormWindowState.Maximized;
            if (isMaximized) AppWindow.WindowState = FormWindowState.Normal;

            Rectangle bounds = AppWindow.DesktopBounds;
            AppWindow.FormBorderStyle = formBorderStyle;

            if (!isMaximized && AppWindow.WindowState == FormWindowState.Normal)
            {
                var afterDesktopBounds = AppWindow.DesktopBounds;
                if (afterDesktopBounds != bounds)                
                    AppWindow.DesktopBounds = bounds;
                    // Restore window bounds with border style change. // Bug: changing window style while active pushes the window to the upper left
            }

            if (isMaximized) AppWindow.WindowState = FormWindowState.Maximized;
            Debug.WriteLine("set form border style to " + formBorderStyle + " with bounds " + AppWindow.DesktopBounds + " " + AppWindow.Bounds);
        }

        private void ResetTooltip()
        {
            _TooltipElement = null;
        }

        public override void BusyOn() => AppWindow.BusyOn();
        public override void BusyOff() => AppWindow.BusyOff();

        /// <summary>
        /// Application.Run blocks until the window closes or ShutDown calls Application.Exit.
        /// </summary>
        public override void Run()
        {
            base.Run();
            AppWindow.Show();
            Application.Run(AppWindow);
        }

        protected override void InvalidateScreen(RUIElement elem)
        {
            // Passing true also invalidates the child controls, which cover the element's screen
            // rectangle.
            AppWindow.Invalidate(elem.ScreenRect, true); // id:invalidateclient
        }

        protected override void ShowSystemMessage(string title, string message)
        {
            var box = new SystemBox(title, message);
            box.Show(); // is modal by itself
        }

        /// <summary>
        /// The stored delegate prevents a second subscription, and the same instance is used to
        /// unsubscribe; calls that repeat the current state do nothing.
        /// </summary>
        void HookUserPrefChanged(bool hookup)
        {
            if (hookup && _UserPrefChangeHandler == null)
            {
                _UserPrefChangeHandler = UserPreferenceChanged;
                SystemEvents.UserPreferenceChanged += _UserPrefChangeHandler;
            }
            else if (!hookup && _UserPrefChangeHandler != null)
            {
                SystemEvents.UserPreferenceChanged -= _UserPrefChangeHandler;
                _UserPrefChangeHandler = null;
            }
        }
        UserPreferenceChangedEventHandler _UserPrefChangeHandler = null;

        private void UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
        }

        protected override void SetWindowTitle(string title)
        {
            AppWindow.Text = title;
        }

        protected override void SetVar(string name, string val)
        {
            base.SetVar(name, val);
        }

        /// <summary>
        /// Runs InitDomDebugFocus first. Insert focuses the focus target, Home the root, and the
        /// arrows move by one step (left/right horizontally, up/down vertically). Back clears the
        /// highlight and Space toggles it on the focused element. Return takes a screenshot of the
        /// focused element, Ctrl+Return one of the root; both then toggle debug mode.
        /// </summary>
        internal void HandleDOMDebugKey(Keys keyData)
        {
            InitDomDebugFocus();
            switch (keyData)
            {
                case Keys.Insert:
                    DOMDebugFocus = FocusTarget;
                    break;
                case Keys.Home:
                    DOMDebugFocus = RootElement;
                    break;
                
                case Keys.Left | Keys.Alt:
                    MoveTrailFocus(-1);
                    break;
                case Keys.Right | Keys.Alt:
                    MoveTrailFocus(-1);
                    break;
                case Keys.Left:
                    MoveDebugFocus(-1, 0);
                    break;
                case Keys.Right:
                    MoveDebugFocus(1, 0);
                    break;
                case Keys.Up:
                    MoveDebugFocus(0, -1);
                    break;
                case Keys.Down:
                    MoveDebugFocus(0, 1);
                    break;
                case Keys.Back:
                    DOMDebugHighlight = null;
                    break;
                case Keys.Space:
                    if (DOMDebugFocus == DOMDebugHighlight) DOMDebugHighlight = null;
                    else DOMDebugHighlight = DOMDebugFocus;
                    break;
                case Keys.Return | Keys.Control:
                    CreateScreenshot(RootElement);
                    ToggleDomDebug();
                    break;

                case Keys.Return:
                    CreateScreenshot(DOMDebugFocus);
                    ToggleDomDebug();
                    break;
            }
        }


        private void MoveTrailFocus(int p)
        {
        }

        /// <summary>
        /// Copies the element's image to the clipboard, then writes it as a PNG. The file is either
        /// the image that ImageTool reports for replacing or a new numbered file.
        /// </summary>
        private void CreateScreenshot(RUIElement element)
        {
            var img = Screenshot(element);
            System.Windows.Forms.Clipboard.SetImage(img);

            var fileExt = ".png";

            // try to find the filename of the current image, otherwise save a new one
            string relFileName = ALBELOR.Words.ImageTool.InsertOrReplaceImageWithRelativePath(fileExt, replaceExisting : false);
            // A non-null relative name means an existing image is being replaced.
            bool replacingImage = relFileName != null;
            if (!replacingImage)
            {
                string fileNameBase = "shot";
                int fileNameNumber = 1;
                while (true)
                {
                    // The "0000" format gives shot0001.png, then shot0002.png if that exists; the
                    // first missing number is used, relative to the current directory.
                    relFileName = fileNameBase + fileNameNumber.ToString("0000") + fileExt;
                    if (!File.Exists(relFileName))
                    {
                        break;
                    }
                    fileNameNumber++;
                }
            }
            Debug.WriteLine("create screenshot " + Path.GetFullPath(relFileName));

            img.Save(relFileName, System.Drawing.Imaging.ImageFormat.Png);

            // Called a second time with true after the file is written.
            if (replacingImage) ALBELOR.Words.ImageTool.InsertOrReplaceImageWithRelativePath(fileExt, true); // update image
        }

        /// <summary>
        /// Clears DOMDebugFocus and repaints synchronously so the debug marker is not captured. It
        /// then copies the element's screen rectangle from the root frame's window, restores the
        /// focus, and invalidates so the marker is repainted later.
        /// </summary>
        public Image Screenshot(RUIElement element)
        {
            var defocus = DOMDebugFocus;
            DOMDebugFocus = null;
            RefreshWindow();
            var frame = RootFrame;
            var img = GDI.GetWindowBitmap(((Control)(object)frame).Handle, element.ScreenRect);
            DOMDebugFocus = defocus;
            InvalidateWindow();
            return img;
        }

        /// <summary>
        /// Invalidate only marks areas dirty; Refresh makes the window and its children paint
        /// before returning.
        /// </summary>
        public void RefreshWindow()
        {
            InvalidateWindow();
            AppWindow.Refresh();
        }

        internal void InvalidateWindow()
        {
            AppWindow.Invalidate(true);
        }

        public void InputDeviceInfo(RawInputHandler.DeviceInfo inputDevice)
        {
            // A device info with a null name asks for the full list to be sent to the server; any
            // other one is registered with the window.
            if (inputDevice.DeviceName == null) SendDeviceInfosToServer();
            else AppWindow.RegisterInputDevice(inputDevice);            
        }

        internal void SendDeviceInfosToServer()
        {
            Debug.WriteLine("send device infos to server");
            SendCommand(Command.InputDeviceInfo(RawInputHandler.GetInputDeviceInfos()), false);                       
        }

        /// <summary>
        /// Created on first access, and again after DisposeClientSoundManager has cleared it.
        /// </summary>
        public IClientSoundManager ClientSoundManager { get {
                if(_ClientSoundManager == null) _ClientSoundManager = new ClientSoundManager(this);
                return _ClientSoundManager;
            } }

        private void DisposeClientSoundManager()
        {
            if(_ClientSoundManager != null)
            {
                _ClientSoundManager.Dispose();
                _ClientSoundManager = null;
            }
        }

        public void SoundManagerCommand(SoundManagerCommand cmd)
        {
            ClientSoundManager.HandleSoundManagerCommand(cmd);
        }

        /// <summary>
        /// The base keeps the session value. Values without a mapping fall back to the default
        /// arrow, and the window cursor is assigned only when it differs.
        /// </summary>
        public override ClientSession.MouseCursor Cursor
        {
            get => base.Cursor;
            set
            {
                base.Cursor = value;
                System.Windows.Forms.Cursor winCursor = Cursors.Default;
                if (value == ClientSession.MouseCursor.Default) winCursor = Cursors.Default;
                else if (value == ClientSession.MouseCursor.Hand) winCursor = Cursors.Hand;
                else if (value == ClientSession.MouseCursor.IBeam) winCursor = Cursors.IBeam;
                else if (value == ClientSession.MouseCursor.SizeNS) winCursor = Cursors.SizeNS;
                else if (value == ClientSession.MouseCursor.SizeWE) winCursor = Cursors.SizeWE;
                if (winCursor != AppWindow.Cursor)
                {
                    AppWindow.Cursor = winCursor;
                }
            }
        }

        public static bool IsActive(Form form)
        {
            // Off Windows the form always counts as active. On Windows it is active only if not
            // disposed and its handle is the foreground window; the disposed check short-circuits
            // before Handle is read.
            if (!CoreEnvironment.IsWindows) return true;
            nint activatedHandle = WinApi.GetForegroundWindow();
            return !form.IsDisposed && activatedHandle == form.Handle;
        }


        public override bool AppWindowIsActive => IsActive(AppWindow);

        public static FormWindowState DefaultWindowState = FormWindowState.Maximized;

        protected override IClientControlContainer CreateContainerInternal()
        {
            var c = new WindowsClientControl(this);
            c.BubbleAllEvents = true;
            return c;
        }

        /// <summary>
        /// Application.Exit ends the message loop that Run entered.
        /// </summary>
        internal override void ShutDown()
        {
            base.ShutDown();
            Application.Exit();
        }
        #endregion
    }


    public static class IntPtrExtension
    {
        /// <summary>
        /// Formats the handle as uppercase hex padded to at least eight digits, so 0x1A2B gives
        /// "00001A2B"; larger 64-bit values print more digits.
        /// </summary>
        public static string GetInfo(this nint handle) => handle.ToString("X8");
    }
}
