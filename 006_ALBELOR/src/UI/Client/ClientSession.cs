/*
 * Runs the client side of a user interface whose screen tree is built and changed by a server,
 * reached over HTTP or through the in-process DirectCall function. A background worker thread
 * starts the server session, then loops: it waits for queued Commands, packs them into
 * HttpActions, posts them, decodes the MessageList reply, and applies it on the UI thread before
 * redrawing. Keyboard and mouse handlers turn input into commands through SendCommand and
 * QueueCommand, and these share the monitor-guarded _Queue with the worker. Side tasks run on pool
 * threads: a long poll lets the server ask for a pull, a keep-alive loop sends refreshes, and a
 * static queue handles raw print jobs. Subclasses supply UI-thread marshalling, windows, focus
 * controls and busy indication.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ALBELOR.Drawing;
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.Controls;
using ALBELOR.UI.Elements;
using ALBELOR.UI.Manager;
using Keys = System.Windows.Forms.Keys;
using Color = System.Drawing.Color;
using Application = ALBELOR.UI.Manager.Application;

namespace ALBELOR.UI.Client
{
    /// <summary>
    /// Holds one server session for one application window. Members that touch controls run on the
    /// UI thread, reached through the Invoke* methods; queue, poll and keep-alive work runs on
    /// other threads.
    /// </summary>
    public abstract class ClientSession : IDisposable
    {
        public bool AutoLogoffEnabled = true;

        public const string SetAutoLogoffCommand = "SetAutoLogoff";

        public void SetAutoLogoff(bool enabled)
        {
            AutoLogoffEnabled = enabled;
        }

        /// <summary>
        /// Covers F2 to F12 only. Contains is compared against the whole key value, modifier bits
        /// included, so only an unmodified function key matches here; Shift+F5 is judged by the
        /// modifier rules instead.
        /// </summary>
        private static Keys[] FunctionKeys = new Keys[] { Keys.F2, Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12 };

        /// <summary>
        /// A server argument that is null, empty or starts with this marker selects in-process
        /// mode, where requests go to Application.Instance through DirectCall instead of the
        /// network.
        /// </summary>
        public const string DirectRequestServerName = "*";
        private string _UserAgent;

        public IClientControlContainer AppWindow; // Formular MDI

        public IClientFrame RootFrame;           // eine HTML Seite
        public IClientControl FocusControl;      // Edit-Control für Textbox/Drop
        public IClientControlContainer FocusContainer;   // Container für Edit-Control

        public RUIElement FocusTarget;      // Ziel für Eingabewerte
        public string FocusTyp;             // Art der Datenkonvertierung

        /// <summary>
        /// Cleared exactly once, inside Terminate under lock(this). CommandLoop and KeepAliveLoop
        /// stop when they see it false.
        /// </summary>
        private bool _Running = true;
        /// <summary>
        /// Set by the "terminateandupdate" message or by a failed session start. Terminate then
        /// runs StartUpdate, and CommandLoop leaves its outer loop instead of starting a new
        /// session.
        /// </summary>
        bool TerminateAndUpdate = false;

        /// <summary>
        /// WaitForServerResponse waits on this monitor. CommandsCompleted pulses it after each
        /// applied reply batch.
        /// </summary>
        private object CommandsCompletedLock = new object();
        private string _ServerURL;
        /// <summary>
        /// Given in seconds and multiplied by 1000 in CreateWebRequest. The static constructor
        /// raises the default of 300 to 30000 for debug applications.
        /// </summary>
        public static int TimeOut = 300;
        /// <summary>
        /// Base URL returned by InitServer. "call.&lt;id&gt;.&lt;ms&gt;" and "poll.&lt;id&gt;" are
        /// appended to it, and relative "openurl" paths are prefixed with it.
        /// </summary>
        public string SessionURL;
        public const string RUIUserAgentName = "ALBELORClient";
        public const string RPiUserAgentName = "RPiClient";
        public const string AndroidUserAgentName = "ALBELORAndroidClient";
        private Thread _WorkerThread;
        /// <summary>
        /// A mouse-up counts as a click only when both axes moved by at most this many pixels from
        /// the mouse-down point. See MouseMoved.
        /// </summary>
        public static int MaxMousePositionJitterForClick = 2;

        /// <summary>
        /// Assigned at the start of CommandLoop before any reply is processed. WorkOnQueue calls it
        /// through a lambda on the UI thread.
        /// </summary>
        private Action<MessageList> DoCommandsFunc;

        protected PrintInfo _PrintInfo;
        public static bool OldUpdaterEnabled = false;
        public RUIElement RootElement;

        public static bool EnablePoll = true;

        /// <summary>
        /// Holds at most one pending long-poll request. StartPoll, SendPoll and CancelPoll swap it
        /// only with Interlocked calls, so concurrent threads never install two polls.
        /// </summary>
        private WebRequest PollRequest;
        public int PingInterval = 0;
        /// <summary>
        /// Seconds the server allows for a poll, set by the "polltimeout" message. Zero or less
        /// turns polling off.
        /// </summary>
        private int PollTimeout = 0;

        /// <summary>
        /// Created lazily by KeepAlive. Its being non-null also marks that KeepAliveLoop was
        /// already started, and it is the monitor that ResetKeepAlive pulses.
        /// </summary>
        private object _KeepAliveLock;
        /// <summary>
        /// Wait time handed to Monitor.Wait in KeepAliveLoop, so it counts milliseconds. The loop
        /// resets it to 0 as soon as it reads it, so a non-zero value means a new time that the
        /// loop has not yet picked up.
        /// </summary>
        private int _KeepAliveTime;
        private static bool DebugSetElement = false;

        public bool KeepAliveAllowed = true;
        protected bool AppWindowOpen = true;

        public static bool EnableBinaryTransferEncoding = true;
        /// <summary>
        /// Copied from the static switch when the instance is created. It selects binary
        /// serialization with an octet-stream content type; when false, text encoding through
        /// Adapter and HttpAction.Encode is used.
        /// </summary>
        private bool BinaryTransfer = EnableBinaryTransferEncoding;

        /// <summary>
        /// Pending commands. The list is also the monitor that QueueCommand and Terminate pulse and
        /// that PollQueueAndPackCommands waits on.
        /// </summary>
        private List<Command> _Queue = new List<Command>();

        /// <summary>
        /// Text of the focus control when it was last read or set by the server. GetCurrentText
        /// compares against it to detect user edits, and SetFocus compares against it to detect
        /// server edits.
        /// </summary>
        private string _LastText;
        /// <summary>
        /// Filled on the UI thread inside GetChangedText and read back on the calling thread,
        /// because a lambda cannot assign the method's out parameter.
        /// </summary>
        private string _CurrentText;
        private int _CurrentTextStart;

        /// <summary>
        /// Static, so it is shared by all sessions. When it is non-null, InitServer,
        /// CallServerWithUrl and OpenUrl skip HTTP entirely. StartPoll never polls in this mode.
        /// </summary>
        public static Func<string, byte[], Action<HttpRequest>, HttpResponse> DirectCall;
        public static Func<string, ALBELOR.Imaging.Image> DirectImage;

        public static bool DOMDebug = false;
        public static bool AllowDOMDebug = false;
        private const string DomDebugUsage = "*** DOMDebug cursor left/right:sibling, up:parent down:1stchild enter:screenshot ctrl-enter:screenshot-selected space:highlight insert:gotofocus backspace:unhighlight";
        private bool DomDebugUsageShown = false;
        protected RUIElement DOMDebugFocus;
        protected RUIElement DOMDebugHighlight;
        public static Color DOMDebugFocusColor = Color.FromArgb(128, 200, 255, 240);
        public static Color DOMDebugHighlightColor = Color.FromArgb(80, 255, 160, 160);
        /// <summary>
        /// Declared for navigation history in DOM debug mode; the methods here move DOMDebugFocus
        /// directly.
        /// </summary>
        private List<RUIElement> DOMDebugTrail = new List<RUIElement>();

        /// <summary>
        /// Images shared by the elements of this session.
        /// </summary>
        public RUIImageCache ImageCache = new RUIImageCache();
        /// <summary>
        /// Maps server-side objects to the client objects built by BuildClientObject. It is locked
        /// with Monitor during changes and disposed together with the session.
        /// </summary>
        private UserObjectCache _UserObjectCache = new UserObjectCache();

        /// <summary>
        /// These members are implemented by the platform-specific subclass. They cover thread
        /// marshalling, window handling, focus controls, busy indication and the container that
        /// holds the focus control.
        /// </summary>
        public abstract void InvokeSynchronousOnUIThread(Delegate invoker);
        public abstract void InvokeAsynchronousOnUIThread(Delegate invoker, bool forceAsync = false);
        protected abstract void ShowSystemMessage(string title, string text);
        public abstract bool AppWindowIsActive { get; }
        protected abstract IClientControl GetFocusControl(string typ);
        protected abstract void CloseAppWindow();
        public abstract MouseButtonStates MouseButtonState { get; }
        protected abstract void SetWindowTitle(string title);
        protected abstract void InvalidateScreen(RUIElement elem);
        public abstract void BusyOn();
        public abstract void BusyOff();
        protected abstract IClientControlContainer CreateContainerInternal();

        /// <summary>
        /// The server is either a URL, used as it stands for HTTP, or the in-process marker or an
        /// empty value. The in-process case needs Application.Instance and copies its direct-call
        /// functions into the static fields. OnInit runs before the worker thread starts, so
        /// printer events are already wired when the first server reply can arrive.
        /// </summary>
        public ClientSession(string server = DirectRequestServerName, bool singleInstance = true, bool autoStartWorkerThread = true)
        {
			// True when no server was given. That case is handled exactly like the "*" marker.
			var domain = string.IsNullOrEmpty(server);
			// Raises the allowed number of concurrent connections, so a call and a long poll to
			// the same host can be open at the same time.
			IPAddrPortCert.SetMaxConnectionLimit(512);
			if (!domain && !server.StartsWith(DirectRequestServerName))
                _ServerURL = server;
            else
            {
				if (domain)
					server = DirectRequestServerName;
				// In-process mode still builds an http URL. DirectCall receives it and can route
				// by its path.
				_ServerURL = "http://" + server;
                var app = Application.Instance;
                if (app == null)
                    throw new Exception("no app instance available for direct client session");
                // Sessions share these static fields, so the most recent in-process session
                // decides them for every session.
                DirectCall = app.DirectCall;
                DirectImage = app.DirectImage;
            }
			OnInit();
			if (autoStartWorkerThread)
				StartWorkerThread();
        }

        /// <summary>
        /// Creates this session's PrintInfo. Printer-change events are subscribed only when
        /// printing is not disabled globally.
        /// </summary>
        protected virtual void OnInit()
        {
			Debug.WriteLine("clientsession oninit");
            _PrintInfo = new PrintInfo();
            if (!PrintInfo.DisablePrinter)
            {
                PrintInfo.SystemChanged += PrintInfo_SystemChanged;
                PrintInfo.PropertyChanged += PrintInfo_PropertyChanged;
                PrintInfo.SettingsChanged += PrintInfo_SettingsChanged;
            }
        }

        /// <summary>
        /// Forwards changed print settings to the server without reading the focus text.
        /// </summary>
        void PrintInfo_SettingsChanged(PrintSettings settings)
        {
            SendCommand(Command.PrintSettings(settings), false);
        }

        /// <summary>
        /// A property change only refreshes the local printer info. A system change, handled next,
        /// is also reported to the server.
        /// </summary>
        void PrintInfo_PropertyChanged(PrintInfo printInfo)
        {
            printInfo.Refresh();
        }

        void PrintInfo_SystemChanged(PrintInfo printInfo)
        {
            SendCommand(Command.PrintInfo(printInfo), false);
        }

        public virtual string UserAgentName { get { return RUIUserAgentName; } }

        /// <summary>
        /// Runs once per process. It lengthens the request timeout for debug applications only when
        /// nobody has changed the default of 300 seconds.
        /// </summary>
        static ClientSession()
        { 
			if (Application.IsDebug && TimeOut == 300)
			{
				TimeOut = 30000;
				Debug.WriteLine("increase clientsession timeout for application with isdebug to " + TimeOut);
			}
        }

        /// <summary>
        /// Reads the "language" argument or setting and applies it to the worker thread, so later
        /// requests carry it in Accept-Language or AddCultureInfo.
        /// </summary>
        private void InitLanguage()
        {
            var app = Application.Instance;
            if (app != null)
            {
                var s = app.ArgumentOrSetting("language");
                var language = Local.ParseLanguage(s);
                Local.SetCurrentThreadLanguage(language);
            }
        }

        /// <summary>
        /// Returns the session URL or null. In-process, the direct call's RedirectURL is used. Over
        /// HTTP, the initial GET is followed and the final ResponseUri is taken, since the server
        /// answers by redirecting to the session address. A WebException is printed and turns into
        /// null, which makes StartServerSession report failure.
        /// </summary>
        private string InitServer(string url)
        {
            Debug.WriteLine("clientsession.initserver " + url);
            InitLanguage();
            if (DirectCall != null)
            {
                // by negotiate call or to direct (in-process) application
                var response = DirectCall(url, null, PrepareInitialRequest);
                var redirectsessionUrl = response.RedirectURL;
                return redirectsessionUrl;
            }

            // Built only on the HTTP path. It holds the client name and the executing assembly's
            // version, and every later web request sends it.
            _UserAgent = UserAgentName + " " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            if (!url.ToLower().StartsWith("http://"))
                url = "http://" + url;
            string sessionUrl = null;
            try
            {
                var request = CreateWebRequestWithUserAgentAndLanguage(url);

                using (var response = request.GetResponse())
                {
                    sessionUrl = response.ResponseUri.ToString();
                }
            }
            catch (WebException e)
            {
                Console.WriteLine("client init server exception: " + e.Message);
            }
            Debug.WriteLine("client init server result:" + sessionUrl);
            return sessionUrl;
        }

        /// <summary>
        /// Prepares the first in-process request. A DirectRequest also gets a reference to this
        /// session so the server side can call back into it.
        /// </summary>
        protected virtual void PrepareInitialRequest(HttpRequest request)
        {
            AddUserAgentLanguageAndTransferModeToRequest(request);
            var directRequest = request as DirectRequest;
            if (directRequest != null)
                directRequest.ClientSession = this;
        }

        /// <summary>
        /// Does nothing when the thread already exists, so both the constructor and Run may call
        /// it. The apartment must be set before Start; the thread is a background thread so it does
        /// not keep the process alive.
        /// </summary>
        protected void StartWorkerThread()
        {
            Debug.WriteLine("clientsession.startworkerthread");
            if (_WorkerThread != null)
                return;
            _WorkerThread = new Thread(CommandLoop);
            _WorkerThread.IsBackground = true;
            _WorkerThread.Priority = ThreadPriority.AboveNormal;
            _WorkerThread.SetApartmentState(ApartmentState.STA);
            _WorkerThread.Start();
        }

        /// <summary>
        /// Worker-thread body. Each pass of the outer loop starts a fresh server session and then
        /// serves the queue until a call returns nothing. It keeps draining while commands remain
        /// after _Running went false, which lets "stopapp" from CloseAndNotifyServer still be sent.
        /// A failed start marks TerminateAndUpdate and terminates.
        /// </summary>
        private void CommandLoop()
        {
            Debug.WriteLine("clientsession.commandloop");
            DoCommandsFunc = DoCommands;
            while (_Running)
            {
                if (StartServerSession())
                {
                    Debug.WriteLine("client start work on queue");
                    // If WorkOnQueue fails while still running and no update is requested, the
                    // outer loop starts a new server session.
                    while (_Running || _Queue.Count > 0)
                        if (!WorkOnQueue())
                        {
                            Debug.WriteLine("client stop work on queue");
                            break;
                        }
                    if (TerminateAndUpdate)
                    {
                        Debug.WriteLine("client leave commandloop with terminateandupdate");
                        Terminate();
                        break;
                    }
                }
                else
                {
                    Debug.WriteLine("client start server session failed");
                    TerminateAndUpdate = true;
                    Terminate();
                    break;
                }
            }
            Debug.WriteLine("client command loop done");
        }

        /// <summary>
        /// The busy indicator stays on for the whole handshake. On success, RunApp is queued first
        /// and a new root element is created; the worker sends RunApp with its first call.
        /// </summary>
        private bool StartServerSession()
        {
            Debug.WriteLine("startserversession");
            try
            {
                BusyOn();
                SessionURL = InitServer(_ServerURL);
                var started = !string.IsNullOrEmpty(SessionURL);
                if (!started)
                    return false;
                Debug.WriteLine("client start session " + SessionURL);
                SendCommand(Command.RunApp(), false);
                Initialize();
                return true;
            }
            finally
            {
                BusyOff();
            }
        }

        /// <summary>
        /// Used for in-process requests. It sends the plain agent name without the version appended
        /// in InitServer.
        /// </summary>
        private void AddUserAgentLanguageAndTransferModeToRequest(HttpRequest request)
        {
            request.UserAgent = UserAgentName;
            request.AddCultureInfo();
            if (BinaryTransfer)
                request.ContentType = "application/octet-stream";
        }

        /// <summary>
        /// Returns true when the key should be sent to the server and false when the local edit
        /// control should handle it. Examples: Ctrl+S returns true (control only, not a clipboard
        /// key); Ctrl+C returns false; plain A in a text box returns false; Ctrl+Alt+Q returns
        /// false because both modifiers are held; plain F5 returns true through FunctionKeys.
        /// </summary>
        public bool WantsInputKey(Keys keydata)
        {
            RUIElement focusTarget = FocusTarget;
            // Pressing a modifier alone is never sent. Tab always goes to the server, so the
            // server decides focus movement.
            switch (keydata & Keys.KeyCode)
            {
                case Keys.Tab:
                    return true;
                case Keys.ShiftKey:
                case Keys.ControlKey:
                case Keys.Menu:
                case Keys.Capital:
                case Keys.LShiftKey:
                case Keys.RShiftKey:
                case Keys.LMenu:
                case Keys.RMenu:
                    return false;
            }
            // When no focused element takes keys itself, every remaining key goes to the server.
            if (focusTarget == null || !focusTarget.HandlesKeys)
                return true;
            // In a single-line field, Enter, paging and vertical navigation go to the server. Left
            // and Right fall through to the modifier check below, so the control keeps them unless
            // Alt or Ctrl is held.
            if (!focusTarget.MultiLine)
                switch (keydata & Keys.KeyCode)
                {
                    case Keys.Return:
                    case Keys.Prior:
                    case Keys.Next:
                    case Keys.End:
                    case Keys.Home:
                    case Keys.Up:
                    case Keys.Down:
                        return true;
                    case Keys.Left:
                    case Keys.Right:
                        break;
                }
            // Check combination keys and control keys
            var alt = ((int)keydata & (int)Keys.Alt) > 0;
            var control = ((int)keydata & (int)Keys.Control) > 0;
            // Copy, paste, cut and select-all with Ctrl stay in the local control.
            if (control && !alt)
                switch (keydata & Keys.KeyCode)
                {
                    case Keys.C:
                    case Keys.V:
                    case Keys.X:
                    case Keys.A:
                        return false;
                }
            return (alt || control) && !(alt && control) // only one of alt or control pressed 
            || FunctionKeys.Contains(keydata); // function key like f2
        }

        /// <summary>
        /// Returns whether the key was taken. Accepted keys are queued as "keydown" together with
        /// the current field text, so the server sees the edit state that the key applies to.
        /// </summary>
        public bool HandleKeyDown(Keys keyData)
        {
            if (!WantsInputKey(keyData))
                return false;
            // With no element given, SendCommand fills in the element under the mouse, then the
            // focus target, then the root.
            var cmd = new Command((Element)null, "keydown");
            cmd.Key = keyData;
            SendCommand(cmd, true);
            return true;
        }

        /// <summary>
        /// Applies the session-wide timeout, converted from seconds to milliseconds.
        /// </summary>
        public static HttpWebRequest CreateWebRequest(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = TimeOut * 1000;
            return request;
        }

        /// <summary>
        /// Adds the UI culture as Accept-Language and the versioned user agent. The octet-stream
        /// content type tells the server to use binary transfer.
        /// </summary>
        public HttpWebRequest CreateWebRequestWithUserAgentAndLanguage(string url)
        {
            var request = CreateWebRequest(url);
            var culture = Thread.CurrentThread.CurrentUICulture;
            request.Headers.Add(HttpRequestHeader.AcceptLanguage, culture.ToString());
            request.UserAgent = _UserAgent;
			if (BinaryTransfer)
				request.ContentType = "application/octet-stream";
            return request;
        }

        /// <summary>
        /// Compares each axis separately with the jitter limit. Example: a start at (10,10) and a
        /// current position of (12,13) gives dx 2, which is within the limit, and dy 3, which
        /// exceeds 2, so the mouse counts as moved.
        /// </summary>
        protected bool MouseMoved()
        {
            int dx = Math.Abs(MousePosition.X - StartPosition.X);
            int dy = Math.Abs(MousePosition.Y - StartPosition.Y);
            var moved = dx > MaxMousePositionJitterForClick || dy > MaxMousePositionJitterForClick;
            return moved;
        }

        /// <summary>
        /// Reports a new frame size to the server as a "resize" command. PackCommand sends its
        /// width and height.
        /// </summary>
        public void SetFrameRect(Rectangle rect, Drawing.Rail rail)
        {
            SendCommand(Command.Resize(null, rect, rail));
        }

        /// <summary>
        /// The finalizer routes to Dispose, so the user object cache is released even when Dispose
        /// was not called.
        /// </summary>
        ~ClientSession()
        {
            Dispose();
        }

        /// <summary>
        /// Subclasses override this to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
            if (_UserObjectCache != null)
                _UserObjectCache.Dispose();
        }

        /// <summary>
        /// Blocks the caller until the next reply batch has been applied, or until the timeout runs
        /// out in milliseconds; zero or less waits without limit. Returns false on timeout. Setting
        /// ScriptRunning also makes CommandsCompleted pulse and makes QueueCommand throw on
        /// overflow instead of dropping commands.
        /// </summary>
        public bool WaitForServerResponse(int timeout)
        {
            ScriptRunning = true;
            if (timeout <= 0)
                timeout = Timeout.Infinite;
            Monitor.Enter(CommandsCompletedLock);
            try
            {
                return Monitor.Wait(CommandsCompletedLock, timeout);
            }
            finally
            {
                Monitor.Exit(CommandsCompletedLock);
            }
        }

        /// <summary>
        /// QueueCommand rejects a command once the queue holds more than this many, so up to 201
        /// entries can be waiting.
        /// </summary>
        public int MaxClientQueueCount = 200;

        /// <summary>
        /// signal servercall finished
        /// </summary>
        public bool ScriptRunning = false;

        /// <summary>
        /// Performs one round trip. It waits for commands, reapplies a pending keep-alive time,
        /// calls the server and decodes the reply. An empty or undecodable reply returns false,
        /// which ends the session loop. Failures while applying the reply are only logged, and true
        /// is still returned.
        /// </summary>
        private bool WorkOnQueue()
        {
            var commands = PollQueueAndPackCommands();
            // Reapplies a time the keep-alive loop has not yet picked up, so it is not lost to a
            // concurrent read.
            if (_KeepAliveTime != 0)
                KeepAlive(_KeepAliveTime);
            byte[] bytes = CallServer(commands);
            if (bytes == null || bytes.Length == 0)
            {
                Debug.WriteLine("no result on client queue: return false from workonqueue");
                return false;
            }

            MessageList messages;

            try
            {
                // The decoder must match the transfer mode sent with the request: text goes
                // through HttpProtocol.ContentEncoding and Adapter, binary through
                // SerializationHelpers.
                if (!BinaryTransfer)
                {
                    string xml = HttpProtocol.ContentEncoding.GetString(bytes);
                    messages = Adapter.DecodeObject(xml) as MessageList;
                }
                else
                {
                    messages = SerializationHelpers.DeserializeByteArrayToType<MessageList>(bytes);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("decoding exception for message from server: " + e.Message);
                return false;
            }
            // Control Changes from Server-Side must be done in UI-Thread
            try
            {
                // Synchronous on purpose: the worker does not pack the next batch until the UI has
                // applied this reply.
                InvokeSynchronousOnUIThread(new Action(() => DoCommandsFunc(messages)));
            }
            catch (Exception ex)
            {
                Debug.WriteLine("work on client queue: exception " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Wakes all waiters in WaitForServerResponse, but only while a script wait is active.
        /// </summary>
        private void CommandsCompleted()
        {
            if (ScriptRunning)
            {
                Monitor.Enter(CommandsCompletedLock);
                try
                {
                    Monitor.PulseAll(CommandsCompletedLock);
                }
                finally
                {
                    Monitor.Exit(CommandsCompletedLock);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. It applies messages in their received order and then schedules a
        /// redraw. The finally block signals completion even for a null list or an exception, so a
        /// waiting script is never left blocked by a failed batch.
        /// </summary>
        private void DoCommands(MessageList messages)
        {
            try
            {
                if (messages == null)
                    return;
                foreach (var msg in messages)
                    HandleMessage(msg);
                Update();
            }
            catch (Exception e)
            {
                Debug.WriteLine("error in rui session docommands: " + e);
                throw e;
            }
            finally
            {
                CommandsCompleted();
            }
        }

        /// <summary>
        /// Dispatches one server message by name. Unknown names and "autorefresh" are ignored.
        /// Subclasses can override this to add messages.
        /// </summary>
        protected virtual void HandleMessage(ALBELOR.UI.Manager.Message msg)
        {
            switch (msg.Name)
            {
                case "setchildren": // Message
                    SetChildren((Message)msg);
                    break;
                case "setelement": // Message
                    SetElement((Message)msg);
                    break;
                case "autorefresh":
                    break;
                case "polltimeout":
                    // Takes effect the next time the queue is empty and StartPoll runs.
                    PollTimeout = (int)msg["time"];
                    break;
                case "keepalive":
                    KeepAlive((int)msg["time"]);
                    break;
                case "setfocus": // Message
                    SetFocus(msg);
                    break;
                case "resetinput": // Message
                    ResetFocus(msg);
                    break;
                case "setvar":
                    SetVar((string)msg["varname"], (string)msg["value"]);
                    break;
                case "systemmessage":
                    ShowSystemMessage((string)msg["title"], (string)msg["message"]);
                    break;
                case "terminateandupdate": // Message
                    // Only marks the request here. The actual stop happens when CommandLoop next
                    // checks the flag, or in Terminate.
                    TerminateAndUpdate = true;
                    break;
                case "terminate":  // Message
                    Terminate();
                    break;
                case "disposeserverobject": // Message
                    DisposeServerObject(msg);
                    break;
                case "gotourl": // Message
                    // "gotourl" carries an absolute URL, while "openurl" is relative to the
                    // session URL and may name a file type for in-process downloads.
                    string gotourl = msg["url"] as string;
                    if (gotourl != null)
                        OpenUrl(gotourl, null);
                    break;
                case "openurl": // Message
                    var url = msg["url"] as string;
                    var filename = msg["file"] as string;
                    if (url != null)
                        OpenUrl(SessionURL + url, filename);
                    break;
                case "getfromurl": // Message
                    var tid = msg["tid"] as string;
                    var xurl = msg["url"] as string;
                    GetFromUrl(tid, xurl); // http get from external webserver
                    break;
                case "command": // Message
                    var cmd = msg["cmd"] as Command;
                    if (cmd != null)
                        OnCommand(cmd);
                    break;
                case "setprintinfo": // Message
                    SetPrintInfo(msg["info"] as PrintInfo);
                    break;
                case "printsetup": // Message
                    PrintSetup(PrintSettingsFromMessage(msg));
                    break;
                case "printpagesetup":
                    PrintPageSetup(PrintSettingsFromMessage(msg));
                    break;
                case "print": // Message
                    Print(msg["element"], PrintSettingsFromMessage(msg));
                    break;
            }
        }

        /// <summary>
        /// Fetches an external URL asynchronously with a plain WebRequest, outside the session
        /// headers. The body, or null on any failure, is queued back to the server under the same
        /// tid, so the server can match the answer to its request.
        /// </summary>
        void GetFromUrl(string tid, string url)
        {
            var req = WebRequest.Create(url);
            req.BeginGetResponse(r =>
            {
                string response = null;
                try
                {
                    var request = (HttpWebRequest)r.AsyncState;
                    var resp = (HttpWebResponse)request.EndGetResponse(r);
                    using (var reader = new StreamReader(resp.GetResponseStream()))
                    {
                        response = reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("error getting " + url + ": " + ex.Message);
                    response = null;
                }
                SendCommand(Command.ResponseFromUrl(tid, response));
            }, req);
        }

        /// <summary>
        /// This session's printer state, created in OnInit.
        /// </summary>
        public PrintInfo PrintInfo
        {
            get { return _PrintInfo; }
        }

        /// <summary>
        /// A null info from the server only refreshes the local printer list. Otherwise only the
        /// current printer is taken over from the server's info.
        /// </summary>
        protected virtual void SetPrintInfo(PrintInfo serverprintInfo)
        {
            if (serverprintInfo == null)
            {
                Debug.WriteLine("setprintinfo refresh");
                PrintInfo.Refresh();
            }
            else
            {
                Debug.WriteLine("setprintinfo setcurrentprinter");
                PrintInfo.CurrentPrinter = serverprintInfo.CurrentPrinter;
            }
        }

        /// <summary>
        /// Dialogs are posted asynchronously, so applying the message batch does not block on the
        /// modal dialog.
        /// </summary>
        protected virtual void PrintPageSetup(PrintSettings printSettings)
        {
            InvokeAsynchronousOnUIThread(new Action(() => PrintInfo.PageSetupDialog(printSettings)));
        }

        protected virtual void PrintSetup(PrintSettings printSettings)
        {
            InvokeAsynchronousOnUIThread(new Action(() => PrintInfo.PrinterSettingsDialog(printSettings, AppWindow)));
        }

        /// <summary>
        /// An element is first linked (session, parents and client objects) so its subtree can be
        /// drawn for printing. If the object is both an RUIElement and an IPagedDocument, the
        /// document-based manager replaces the element-based one. Other objects are ignored.
        /// </summary>
        protected virtual void Print(object printObject, PrintSettings printSettings)
        {
            ClientPrintManager printManager = null;
            var element = printObject as RUIElement;
            if (element != null)
            {
                LinkChildren(element);
                printManager = new ClientPrintManager(this, printSettings, element);
            }
            var document = printObject as IPagedDocument;
            if (document != null)
                printManager = new ClientPrintManager(this, printSettings, document);
            if (printManager != null)
                printManager.Execute();
        }

        private PrintSettings PrintSettingsFromMessage(ALBELOR.UI.Manager.Message msg)
        {
            return msg["printsettings"] as PrintSettings;
        }

        /// <summary>
        /// When in-process and the file name begins with a dot, the name is used as an extension.
        /// The content is fetched directly, written to a temp file and opened with the shell; for
        /// example ".pdf" yields the temp file name with ".pdf" appended. In all other cases the
        /// URL itself is handed to the shell, but only for absolute http, https or mailto URLs.
        /// </summary>
        public virtual void OpenUrl(string url, string filename)
        {
            if (DirectCall != null && filename != null && filename.StartsWith("."))
            {
                var response = DirectCall(url, null, null) as DirectResponse;
                if (response == null)
                {
                    Debug.WriteLine("no response in direct call to  " + url);
                    return;
                }
                if (response.Data == null)
                {
                    Debug.WriteLine("no response data in direct call to  " + url);
                    return;
                }
                var mimeContent = response.Data as IMimeContent;
                if (mimeContent == null)
                {
                    Debug.WriteLine("no mime content in direct call to  " + url);
                    return;
                }
                var bytes = mimeContent.Bytes;
                if (bytes == null)
                    return;
                var tempName = Path.GetTempFileName() + filename;
                File.WriteAllBytes(tempName, bytes);
                try
                {
                    Process.Start(tempName);
                    return;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("cannot open tempfile: " + ex);
                    return;
                }
            }
            // From here on the file name is used only in log text, so a placeholder replaces null.
            if (filename == null) filename = "?";
            Debug.WriteLine("openurl " + url + " as " + filename);
            if (!IsWebUrl(url))
            {
                Debug.WriteLine("not opening " + filename.NullEmpty() + " via unsupported url " + url);
                return;
            }
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                Debug.WriteLine("error opening " + filename.NullEmpty() + " via " + url + Environment.NewLine + e);
            }
        }

        /// <summary>
        /// Accepts only absolute URIs with the http, https or mailto scheme. Relative paths and
        /// other schemes return false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto;
        }

        /// <summary>
        /// Launches the external updater only when OldUpdaterEnabled is set and the updater file
        /// exists. It clears TerminateAndUpdate so the update runs at most once. The argument
        /// string is "WaitForServer", followed by ExeArgs="..." with the application's quoted
        /// arguments when there are any.
        /// </summary>
        private bool StartUpdate()
        {
            if (!OldUpdaterEnabled)
                return false;
            var updaterProgramPath = Tools.UpdaterProgramPath;
            if (string.IsNullOrEmpty(updaterProgramPath) || !File.Exists(updaterProgramPath))
            {
                Debug.WriteLine("no client updater " + updaterProgramPath);
                return false;
            }
            TerminateAndUpdate = false;

            var arg = Application.Instance.Arguments.QuotedArgs;
            if (arg != string.Empty)
                arg = " ExeArgs=\"" + arg + '"';
            arg = "WaitForServer" + arg;

            Debug.WriteLine("client run " + updaterProgramPath + " " + arg);
            Tools.RunProgram(updaterProgramPath, arg);
            return true;
        }

        /// <summary>
        /// Posts a full redraw to the UI thread. The root is drawn in invalidate mode, clipped to
        /// its own size. The user object cache is marked inactive before the tree's
        /// UpdateUserControl pass and then asked to show active and hide inactive objects, so these
        /// three calls must stay in this order.
        /// </summary>
        public void Update()
        {
            InvokeAsynchronousOnUIThread(new Action(() =>
            {
                AdjustRootFrameSize();
                using (var dc = new DrawContext(DrawContext.Modes.Invalidate, RootFrame))
                {
                    dc.ClipRect = new RectangleF(0f, 0f, RootElement.Width, RootElement.Height);
                    RootElement.Draw(dc);
                    _UserObjectCache.SetInactive();
                    RootElement.UpdateUserControl(dc);
                    _UserObjectCache.ShowActiveHideInactive();
                }
            }));
        }

        /// <summary>
        /// Hook for subclasses to size the root frame before each redraw.
        /// </summary>
        protected virtual void AdjustRootFrameSize()
        {
        }

        /// <summary>
        /// Clears AppWindowOpen first, so Terminate does not try to close a window that is already
        /// closing.
        /// </summary>
        public void AppWindowClosing()
        {
            AppWindowOpen = false;
            CloseAndNotifyServer();
        }

        public virtual void DeviceRegistered(RawInputHandler.DeviceInfo deviceInfo)
        {
        }
        /// <summary>
        /// Queues "stopapp" with the current text and then terminates. CommandLoop keeps draining
        /// the queue after _Running is cleared, so the command still reaches the server.
        /// </summary>
        public void CloseAndNotifyServer()
        {
            SendCommand(new Command("stopapp"), true);
            Terminate();
        }

        /// <summary>
        /// Each server session start builds a new, empty root. Server messages then fill it by
        /// path.
        /// </summary>
        protected virtual void Initialize()
        {
            RootElement = new RUIElement();
            RootElement.Session = this;
        }

        /// <summary>
        /// Runs on the UI thread and takes effect only once, because the flag is checked and
        /// cleared under lock(this). It pulses _Queue so a worker blocked waiting for commands
        /// wakes up and sees _Running is false. Then the updater is optionally started, the window
        /// is closed if still open, and ShutDown is called. When the worker thread calls this, it
        /// blocks until the UI thread has run it.
        /// </summary>
        protected void Terminate()
        {
            InvokeSynchronousOnUIThread(new Action(() =>
            {
                lock (this)
                {
                    if (!_Running)
                        return;
                    _Running = false;
                }
                Debug.WriteLine("client terminate");
                Monitor.Enter(_Queue);
                try
                {
                    Monitor.Pulse(_Queue);
                }
                finally
                {
                    Monitor.Exit(_Queue);
                }
                if (TerminateAndUpdate)
                    StartUpdate();
                if (AppWindowOpen)
                    CloseAppWindow();
                ShutDown();
            }));
        }

        /// <summary>
        /// Resolves the message's "id" path from the root. A missing element is logged and null is
        /// returned, so the calling handler skips the message.
        /// </summary>
        private RUIElement GetElementByPath(ALBELOR.UI.Manager.Message message)
        {
            var id = (string)message["id"];
            RUIElement element = null;
            element = RootElement.ElementByPath(id);
            if (element == null)
                Debug.WriteLine("cannot find element with id " + id);
            return element;
        }

        /// <summary>
        /// Replaces an element's content in place, so parent links and references to the object
        /// stay valid. SaveOriginal runs before the copy so the element keeps its previous state.
        /// The server object is then swapped for its client object and the font is reset. Locking
        /// the element keeps other users of the same lock from seeing it half updated.
        /// </summary>
        private void SetElement(Message message)
        {
            if (DebugSetElement)
                Debug.WriteLine("setelement");
            var element = GetElementByPath(message);
            if (element == null)
                return;
            var newElement = message["element"] as RUIElement;
            if (newElement == null)
                return;
            lock (element)
            {
                element.SaveOriginal();
                newElement.CopyTo(element);
                LinkElement(element);
                element.ResetFontIfChanged();
            }
        }

        /// <summary>
        /// If the element refers to a server object, it is replaced by the matching client object.
        /// A null from GetClientObject leaves the server object in place.
        /// </summary>
        private void LinkElement(RUIElement element)
        {
            if (element.Object != null)
            {
                var serverObject = element.Object;
                var clientObject = GetClientObject(serverObject);
                if (clientObject != null)
                    element.Object = clientObject;
            }
        }

        /// <summary>
        /// Uses double-checked lookup: an unlocked read first, then a second read under the cache
        /// lock before building, so two threads do not build the same client object. Null results
        /// are not cached and are built again next time. Exceptions are logged, and whatever was
        /// found before the failure, usually null, is returned.
        /// </summary>
        public object GetClientObject(object serverobject)
        {
            var clientObject = _UserObjectCache[serverobject];
            if (clientObject == null)
            {
                Monitor.Enter(_UserObjectCache);
                try
                {
                    clientObject = _UserObjectCache[serverobject];
                    if (clientObject == null)
                    {
                        clientObject = BuildClientObject(serverobject);
                        if (clientObject != null)
                            _UserObjectCache.Add(serverobject, clientObject);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine("getclientobject failure: " + e);
                }
                finally
                {
                    Monitor.Exit(_UserObjectCache);
                }
            }
            return clientObject;
        }

        /// <summary>
        /// Removes and disposes the client counterpart of a server object. Nothing happens when the
        /// message carries no IServerObject or no client object was ever built for it.
        /// </summary>
        private void DisposeServerObject(ALBELOR.UI.Manager.Message msg)
        {
            var serverObject = msg["serverobject"] as IServerObject;
            if (serverObject == null)
                return;
            var clientObject = _UserObjectCache[serverObject];
            if (clientObject == null)
                return;
            Monitor.Enter(_UserObjectCache);
            try
            {
                _UserObjectCache.Remove(serverObject);
                var disposable = clientObject as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            catch (Exception e)
            {
                Debug.WriteLine("error disposing server object: " + e);
            }
            finally
            {
                Monitor.Exit(_UserObjectCache);
            }
        }

        /// <summary>
        /// Walks the whole subtree depth-first, setting session and parent links and swapping in
        /// client objects. Elements that arrive from the server do not have these links yet.
        /// </summary>
        protected void LinkChildren(RUIElement element)
        {
            if (element.Children != null)
                foreach (RUIElement child in element.Children)
                {
                    child.Session = this;
                    child.Parent = element;
                    LinkElement(child);
                    LinkChildren(child);
                }
        }

        /// <summary>
        /// Replaces an element's children. The same list reference is skipped, so applying it twice
        /// does not disconnect and relink the same children. Old children are disconnected first.
        /// </summary>
        private void SetChildren(Message message)
        {
            if (DebugSetElement)
                Debug.WriteLine("setchildren");
            var element = GetElementByPath(message);
            if (element == null)
                return;
            var children = message["children"] as RUIElementList;
            if (element.Children == children)
            {
                Debug.WriteLine("children already set");
                return;
            }
            lock (element)
            {
                if (element.Children != null)
                    foreach (RUIElement child in element.Children)
                        child.Disconnect();
                // Original pointing to itself means no snapshot was taken yet. A copy that holds
                // the old children becomes the original, so the state before the change is kept.
                if (element.Original == element)
                {
                    var original = new RUIElement();
                    element.CopyTo(original);
                    original.Children = element.Children;
                    element.Original = original;
                }
                element.Children = children;
                LinkChildren(element);
            }
        }

        /// <summary>
        /// Waits for commands and takes them all at once. With an empty queue it starts a long poll
        /// and waits on the monitor, which releases the lock until QueueCommand or Terminate
        /// pulses. After a wake-up by Terminate the queue can still be empty, and an empty list is
        /// returned.
        /// </summary>
        private List<HttpAction> PollQueueAndPackCommands()
        {
            Monitor.Enter(_Queue);
            try
            {
                if (_Queue.Count == 0)
                {
                    StartPoll();
                    Monitor.Wait(_Queue);
                }
                var actions = new List<HttpAction>();
                foreach (var cmd in _Queue)
                    actions.Add(PackCommand(cmd));
                _Queue.Clear();
                return actions;
            }
            finally
            {
                Monitor.Exit(_Queue);
            }
        }

        /// <summary>
        /// Turns a command into name/value fields. Every action carries name, element id, caret
        /// start, mouse position and buttons; the text is added only when present. Type-specific
        /// fields follow; for example a "resize" of 800x600 adds width "800" and height "600".
        /// Other commands carry their data as an object or as Adapter text.
        /// </summary>
        private HttpAction PackCommand(Command cmd)
        {
            var action = new HttpAction();
            var name = cmd.Name.ToLower();
            action["name"] = name;
            action["id"] = cmd.IdElement;
            if (cmd.Text != null)
                action["text"] = cmd.Text;
            action["textstart"] = cmd.TextStart.ToString();
            action["x"] = cmd.MousePos.X.ToString();
            action["y"] = cmd.MousePos.Y.ToString();
            action["but"] = ((int)cmd.MouseButtonState).ToString();
            switch (name)
            {
                case "keydown":
                    action["keycode"] = ((int)cmd.Key).ToString();
                    break;
                case "mousewheel":
                    action["delta"] = ((int)cmd.Data).ToString();
                    break;
                case "mousemove":
                    break;
                case "drag":
                    action["dx"] = cmd.Point.X.ToString();
                    action["dy"] = cmd.Point.Y.ToString();
                    break;
                case "resize":
                    var rect = cmd.ResizeInfo.Rect;
                    action["width"] = rect.Width.ToString();
                    action["height"] = rect.Height.ToString();
                    break;
                default:
                    if (cmd.Data == null)
                        break;
                    if (BinaryTransfer)
                        action.Data = cmd.Data;
                    else
                    {
                        var data = Adapter.EncodeObject(cmd.Data);
                        if (!string.IsNullOrEmpty(data))
                            action["data"] = data;
                    }
                    break;
            }
            // Text mode needs the action encoded before SerializeActions calls ToString on it.
            if (!BinaryTransfer)
                action.Encode();
            return action;
        }

        /// <summary>
        /// Always stamps the current mouse position and button state onto the command.
        /// </summary>
        public virtual void SendCommand(Command cmd, bool includeText = false)
        {
            SendCommand(cmd, includeText, true);
        }

        /// <summary>
        /// Fills in what the caller left empty and queues the command. The element id falls back to
        /// the mouse element, then the focus target, then the root. Text is read from the focus
        /// control only when asked for and not already set.
        /// </summary>
        public virtual void SendCommand(Command cmd, bool includeText, bool setMousePos)
        {
            if (setMousePos)
            {
                cmd.MousePos = MousePosition;
                cmd.MouseButtonState = MouseButtonState;
            }
            if (cmd.IdElement == null)
            {
                var element = MouseElement;
                if (element == null)
                    element = CommandElement;
                if (element != null)
                    cmd.IdElement = element.Path;
            }
            if (cmd.Text == null && includeText)
                cmd.Text = GetChangedText(false, out cmd.TextStart);
            QueueCommand(cmd);
        }

        /// <summary>
        /// While the queue holds more than MaxClientQueueCount commands, new ones are rejected.
        /// During a script wait this throws; otherwise the command is dropped with a log line. The
        /// pulse wakes the worker waiting in PollQueueAndPackCommands.
        /// </summary>
        private void QueueCommand(Command cmd)
        {
            Monitor.Enter(_Queue);
            try
            {
                if (_Queue.Count > MaxClientQueueCount)
                {
                    var text = "Queue overflow:" + _Queue.Count + " ignored:" + cmd.Name;
                    if (ScriptRunning)
                        throw new Exception(text);
                    Debug.WriteLine(text);
                }
                else
                    _Queue.Add(cmd);
                if (_Queue.Count > 0)
                    Monitor.Pulse(_Queue);
            }
            finally
            {
                Monitor.Exit(_Queue);
            }
        }

        /// <summary>
        /// Reads the focus control on the UI thread and blocks the caller until the value is
        /// available.
        /// </summary>
        protected string GetChangedText(bool onlyChanged, out int textstart)
        {
            InvokeSynchronousOnUIThread(new Action(() => _CurrentText = GetCurrentText(onlyChanged, out _CurrentTextStart)));
            textstart = _CurrentTextStart;
            return _CurrentText;
        }

        /// <summary>
        /// Returns null and a start of -1 when the focus control holds no text. With onlyChanged,
        /// it also returns null when the text equals _LastText. Any text that is returned becomes
        /// the new _LastText.
        /// </summary>
        private string GetCurrentText(bool onlyChanged, out int textstart)
        {
            textstart = -1;
            var clientText = FocusControl as IClientText;
            if (clientText == null)
                return null;
            var text = clientText.Text;
            textstart = clientText.SelectionStart;
            if (Application.DebugClient)
                Debug.WriteLine("getcurrenttext: " + text.ObjString() + " <= " + _LastText.ObjString() + " onlychanged:" + onlyChanged);
            if (onlyChanged && text == _LastText)
                return null;
            _LastText = text;
            return text;
        }

        /// <summary>
        /// Sends one batch and returns the raw reply bytes, or null on any exception. WorkOnQueue
        /// treats null as the end of the session. The URL carries a sequence number and the
        /// previous call's duration; for example, session ".../s/" with id 7 after a 42 ms call
        /// gives ".../s/call.7.42".
        /// </summary>
        private byte[] CallServer(List<HttpAction> actions)
        {
            BusyOn();
            try
            {
                var url = SessionURL + "call." + GetNextRequestId() + "." + LastCallDuration;
                var start = DateTime.UtcNow;
                var bytes = SerializeActions(actions);
                var result = CallServerWithUrl(url, bytes);
                // Measured from the start of serialization to the received reply. It is reported
                // to the server in the next call URL.
                LastCallDuration = (int)(DateTime.UtcNow - start).TotalMilliseconds;
                if (Application.DebugClient)
                    Debug.WriteLine(string.Format("callserver {0} ms for {1}", LastCallDuration, url));
                return result;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                BusyOff();
            }
            return null;
        }

        /// <summary>
        /// In-process calls go straight to DirectCall, using the same content type rule. Over HTTP,
        /// any pending poll is aborted first, then the batch is posted. The reply is read to
        /// exactly its Content-Length, or copied completely when the length is unknown (-1). A
        /// stream that ends early raises an IOException, which CallServer turns into null.
        /// </summary>
        private byte[] CallServerWithUrl(string url, byte[] bytes)
        {
            if (DirectCall != null)
                return DirectCall(url, bytes, directRequest =>
                {
                    if (BinaryTransfer)
                        directRequest.ContentType = "application/octet-stream";
                }).ContentBytes;
            CancelPoll();
            var request = CreateWebRequestWithUserAgentAndLanguage(url);
            if (Application.DebugClient)
                Debug.WriteLine(string.Format("client callserver on url {0} with {1} bytes", url, bytes.Length));
            request.Method = "POST";
            request.ContentLength = bytes.Length;
            var requestStream = request.GetRequestStream();
            requestStream.Write(bytes, 0, bytes.Length);
            requestStream.Close();
            using (var response = request.GetResponse())
            {
                var length = (int)response.ContentLength;
                if (Application.DebugClient)
                    Debug.WriteLine(string.Format("client callserver got web response with length {0}", length));
                var responseStream = response.GetResponseStream();
                if (length < 0)
                {
                    using (var ms = new MemoryStream())
                    {
                        responseStream.CopyTo(ms);
                        return ms.ToArray();
                    }
                }
                var result = new byte[length];
                var read = 0;
                while (read < length)
                {
                    var count = responseStream.Read(result, read, length - read);
                    if (count <= 0)
                        throw new IOException("connection closed before response completed");
                    read += count;
                }
                return result;
            }
        }

        /// <summary>
        /// Binary mode serializes the whole list at once. Text mode concatenates each action's
        /// encoded text and converts it to bytes with the protocol's encoding.
        /// </summary>
        private byte[] SerializeActions(List<HttpAction> actions)
        {
            if (BinaryTransfer)
                return SerializationHelpers.SerializeTypeToByteArray<List<HttpAction>>(actions);
            var builder = new StringBuilder();
            foreach (var action in actions)
                builder.Append(action.ToString());
            return HttpProtocol.ContentEncoding.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Exchange takes the request and clears the field in one step, so only one thread aborts a
        /// given poll. The abort makes the blocked GetResponse in SendPoll fail.
        /// </summary>
        private void CancelPoll()
        {
            var req = Interlocked.Exchange<WebRequest>(ref PollRequest, null);
            if (req == null)
                return;
            try
            {
                req.Abort();
            }
            catch (Exception e)
            {
                Debug.WriteLine("error aborting poll request: " + e.Message);
            }
        }

        /// <summary>
        /// Starts a long poll only when polling is enabled, over HTTP, and no poll is already
        /// pending. The compare-exchange installs the request only if the field is still empty. The
        /// blocking send runs on a pool thread so the worker can keep waiting on its queue.
        /// </summary>
        private void StartPoll()
        {
            if (PollTimeout <= 0)
                return;
            if (DirectCall != null)
                return;
            var reg = PollRequest;
            if (reg != null)
                return;
            var url = SessionURL + "poll." + GetNextRequestId();
            var req = WebRequest.Create(url);

            req.Timeout = PollTimeout * 1000;

            if (Interlocked.CompareExchange<WebRequest>(ref PollRequest, req, null) != null)
            {
                // A poll was started in the mean time, probably no need to start a second poll
                return;
            }
            // Start the poll on a separate thread...
            ThreadPool.QueueUserWorkItem(SendPoll, req);
        }

        /// <summary>
        /// Shared by call and poll URLs, so every request gets a distinct number. The first one is
        /// 1.
        /// </summary>
        private int _IdRequest = 0;
        private int LastCallDuration = 0;

        private int GetNextRequestId()
        {
            return Interlocked.Increment(ref _IdRequest);
        }

        /// <summary>
        /// Runs on a pool thread. It ignores a request that is no longer the current poll. The
        /// reply text is scanned for the markers "quitclient", which shuts down, and "pull", which
        /// queues a pull and so wakes the worker. The field is cleared only if it still holds this
        /// request. Any failure, including an abort by CancelPoll, starts a new poll.
        /// </summary>
        private void SendPoll(object state)
        {
            var req = state as WebRequest;
            if (req != PollRequest)
                return;
            var reset = false;
            try
            {
                using (var resp = req.GetResponse())
                {
                    using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.Default))
                    {
                        var text = reader.ReadToEnd();
                        if (text.Contains("quitclient"))
                            ShutDown();
                        if (text.Contains("pull"))
                            SendPull();
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is WebException))
                    Debug.WriteLine("poll exception " + e);
                reset = true;
            }
            Interlocked.CompareExchange<WebRequest>(ref PollRequest, null, req);
            if (reset)
                StartPoll();
        }

        /// <summary>
        /// "appname" sets the window title. Other names have no effect here, and subclasses can
        /// extend this.
        /// </summary>
        protected virtual void SetVar(string name, string val)
        {
            switch (name)
            {
                case "appname":
                    SetWindowTitle(val);
                    break;
                case "debug":
                    break;
            }
        }

        /// <summary>
        /// Ignored when keep-alive is not allowed. The first call creates the lock and starts
        /// KeepAliveLoop once, double-checked under the session monitor. A new time is handed over
        /// on a pool thread, because ResetKeepAlive blocks on the loop's lock. The loop resets the
        /// field to 0 after reading it, so sending the same time again still counts as new.
        /// </summary>
        private void KeepAlive(int timeout)
        {
            if (!KeepAliveAllowed)
                return;
            if (_KeepAliveLock == null)
            {
                Monitor.Enter(this);
                try
                {
                    if (_KeepAliveLock == null)
                    {
                        _KeepAliveLock = new object();
                        ThreadPool.QueueUserWorkItem(_ => KeepAliveLoop(), null);
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            if (timeout != _KeepAliveTime)
                ThreadPool.QueueUserWorkItem(_ => ResetKeepAlive(timeout), null);
        }

        /// <summary>
        /// ensure automatically calls of serverprocess instrumetn within a defined interval of KeepAliveTime secods
        /// </summary>
        private void ResetKeepAlive(int timeout)
        {
            Monitor.Enter(_KeepAliveLock);
            try
            {
                _KeepAliveTime = timeout;
                Monitor.Pulse(_KeepAliveLock);
            }
            finally
            {
                Monitor.Exit(_KeepAliveLock);
            }
        }

        /// <summary>
        /// Holds the lock except while waiting, so a reset can only happen during the wait. A wait
        /// that ends by timeout, without a reset, queues one refresh. Example: after a reset to
        /// 5000, five idle seconds produce a "refresh", and the loop then waits without limit until
        /// the next reset.
        /// </summary>
        private void KeepAliveLoop() // loop sends a refresh command to the server after a certain time of inactivity
        {
            Monitor.Enter(_KeepAliveLock);
            try
            {
                while (_Running)
                {
                    int msecTimeout = _KeepAliveTime;
                    _KeepAliveTime = 0;
                    if (msecTimeout <= 0)
                        msecTimeout = Timeout.Infinite;
                    if (!Monitor.Wait(_KeepAliveLock, msecTimeout))
                    {
                        SendRefresh();
                    }
                }
            }
            finally
            {
                Monitor.Exit(_KeepAliveLock);
            }
        }

        /// <summary>
        /// Queued like user input, so it also carries the mouse position and element id.
        /// </summary>
        internal void SendRefresh()
        {
            var cmd = new Command("refresh");
            SendCommand(cmd);
        }

        internal void SendPull()
        {
            var cmd = new Command("pull");
            // A pull asked for by the server's poll reply, marked so it is not treated as a
            // refresh.
            cmd.Refresh = false;
            SendCommand(cmd);
        }

        /// <summary>
        /// Returns true when a registered dynamic handler took the command. Unhandled commands are
        /// logged and report false.
        /// </summary>
        public virtual bool OnCommand(Command cmd)
        {
            if (DynamicCommandHandler.Execute(this, cmd))
                return true;
            Debug.WriteLine("unhandled server command: " + cmd);
            return false;
        }

        /// <summary>
        /// Clears the focus references without hiding the control.
        /// </summary>
        private void ResetFocus(ALBELOR.UI.Manager.Message msg)
        {
            FocusControl = null;
            FocusTarget = null;
        }

        /// <summary>
        /// Places the client edit control over the focused element. The message carries an outer
        /// rectangle (x, y, w, h) and a control rectangle (x2 to h2), the element path, the "tc"
        /// flag and the control type. A message without "x" is ignored. The root is never focused.
        /// With "tc" the current control is hidden and its text is overwritten from the server;
        /// otherwise, server text that changed is only filled in when AutoFill is set. Keyboard
        /// focus moves only while the window is active.
        /// </summary>
        private void SetFocus(ALBELOR.UI.Manager.Message msg)
        {
            var v = msg["x"];
            if (v == null)
                return;
            var rect = new Rectangle((int)v, (int)msg["y"], (int)msg["w"], (int)msg["h"]);
            var rectrow2 = new Rectangle((int)msg["x2"], (int)msg["y2"], (int)msg["w2"], (int)msg["h2"]);
            var target = GetElementByPath(msg);

            if (target == RootElement) // never give focus to root element, which would cover entire window
                target = null;

            var focus = (bool)msg["tc"];
            var focusLostInServer = focus;
            if (focusLostInServer)
            {
                if (FocusControl != null)
                {
                    FocusControl.Hide();
                }
            }

            IClientText clientText;
            if (target == null)
            {
                FocusControl = null;
                FocusTarget = null;
            }
            else
            {
                var typ = (string)msg["typ"] ?? string.Empty;

                FocusControl = GetFocusControl(typ);
                FocusTarget = target;
            }

            clientText = FocusControl as IClientText;
            if (clientText != null)
            {
                // FocusTarget is non-null here, because a text control exists only when a target
                // was found.
                clientText.NotifyServer = FocusTarget.NotifyServer;
                var text = FocusTarget.Text;
                var textchanged = text != _LastText;
                var usertext = clientText.Text;
                if (focusLostInServer)
                {
                    clientText.Text = text;
                    if (Application.DebugClient)
                        Debug.WriteLine("set lasttext in setfocus: " + _LastText.ObjString() + " => " + text.ObjString());
                    _LastText = text;
                }
                else if (textchanged)
                {
                    if (AutoFill)
                        clientText.FillUpText(text);
                }

                clientText.Font = target.Font;
                clientText.ForeColor = target.Foreground;
                clientText.BackColor = target.Background;
                // Leaves room for the drop button on both rectangles. For example, a 200-pixel
                // field with a 20-pixel drop box gives an edit area 180 pixels wide.
                if(target.IsDrop)
                {
                    int rightOffset = target.DropBoxRect.Width ;
                    rect.Width -= rightOffset;
                    rectrow2.Width -= rightOffset ;
                }
            }

            var adjust = Drawing.Rail.One;
            // The root frame's focus rectangle is the outer rectangle adjusted by Rail.One.
            if (RootFrame != null)
                RootFrame.FocusRect = rect + adjust;

            // The container takes the outer rectangle and the control the inner one. Without a
            // control, the whole container is hidden.
            if (FocusContainer != null)
            {
                FocusContainer.Bounds = rect;
                if (FocusControl != null)
                {
                    FocusControl.Bounds = rectrow2;
                    FocusContainer.Show();
                    FocusControl.Show();
                }
                else
                    FocusContainer.Hide();
            }

            if (AppWindowIsActive)
            {
                if (FocusControl != null)
                {
                    FocusControl.Focus();
                }
                else
                {
                    if (RootFrame != null)
                        RootFrame.Focus();
                }
            }
        }

        /// <summary>
        /// gets a cutted representation of string text
        /// </summary>
        private string ShortText(string text)
        {
            if (text == null)
                return "<null>";
            if (text.Length < 20)
                return text;
            return text.Substring(0, 20) + (text.Length > 20 ? "..[" + text.Length + "]" : string.Empty);
        }

        /// <summary>
        /// Recurses up to the root and then applies each element's clip and transform on the way
        /// back down. The context thus ends up in the given element's coordinates. Returns false
        /// when the chain reaches null before the root, meaning the element is no longer under the
        /// root.
        /// </summary>
        private static bool AdjustDCForRoot(DrawContext dc, RUIElement root, RUIElement element)
        {
            if (element == null)
                return false;
            if (root != element && !AdjustDCForRoot(dc, root, element.Parent))
                return false;
            element.ClipAndTransform(dc, true);
            return true;
        }

        /// <summary>
        /// Saves and restores the draw state around the fill. The element's box is drawn in its
        /// parent's coordinates. Returns false when the element is missing or detached.
        /// </summary>
        private static bool DrawDOMDebug(DrawContext dc, RUIElement root, RUIElement element, Color color)
        {
            if (element == null)
                return false;
            using (new DrawContext.State(dc))
            {
                if (AdjustDCForRoot(dc, root, element.Parent))
                {
                    dc.FillRectangle(GDICache.GetBrush(color), element.Left, element.Top, element.Width, element.Height);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Draws the highlight and focus overlays, in that order. A reference whose element is no
        /// longer in the tree is dropped.
        /// </summary>
        internal void DrawDOMDebug(DrawContext dc)
        {
            if (!DrawDOMDebug(dc, RootElement, DOMDebugHighlight, DOMDebugHighlightColor))
                DOMDebugHighlight = null;
            if (!DrawDOMDebug(dc, RootElement, DOMDebugFocus, DOMDebugFocusColor))
                DOMDebugFocus = null;
        }

        /// <summary>
        /// DOMDebug is static, so toggling it affects every session. The usage text is logged only
        /// the first time.
        /// </summary>
        internal void ToggleDomDebug()
        {
            DOMDebug = !DOMDebug;
            if (DOMDebug)
            {
                SetWindowTitle("DOM Debug");
                if (!DomDebugUsageShown)
                {
                    Debug.WriteLine(DomDebugUsage);
                    DomDebugUsageShown = true;
                }
                InitDomDebugFocus();
            }
        }

        /// <summary>
        /// Writes the element tree into a fresh trace buffer starting at level 0 and then saves it.
        /// </summary>
        internal void DumpUIState()
        {
            RUIElement.TraceStringBuilder = new StringBuilder();
            RUIElement.TraceLevel = 0;
            RootElement.WriteTrace();
            RUIElement.SafeTrace();
        }

        /// <summary>
        /// Starts from the current input focus, or from the root when nothing is focused. An
        /// existing debug focus is kept.
        /// </summary>
        protected void InitDomDebugFocus()
        {
            if (DOMDebugFocus == null)
                DOMDebugFocus = FocusTarget;
            if (DOMDebugFocus == null)
                DOMDebugFocus = RootElement;
        }

        /// <summary>
        /// dx steps among siblings, and dy -1 moves to the parent while dy 1 moves to the first
        /// child. A move that is not possible beeps and leaves the focus unchanged. An element
        /// missing from its parent's list keeps index -1 and also beeps.
        /// </summary>
        protected void MoveDebugFocus(int dx, int dy)
        {
            if (dx != 0)
            {
                if (DOMDebugFocus.Parent == null)
                    return;
                var siblings = DOMDebugFocus.Parent.Children;
                var index = siblings.IndexOf(DOMDebugFocus);
                if (index >= 0)
                    index += dx;
                if (index < 0 || index >= siblings.Count)
                    Beep();
                else
                    DOMDebugFocus = siblings[index];
            }
            if (dy != 0)
            {
                if (dy == -1 && DOMDebugFocus.Parent != null)
                    DOMDebugFocus = DOMDebugFocus.Parent;
                else if (dy == 1 && DOMDebugFocus.Children != null && DOMDebugFocus.Children.Count > 0)
                    DOMDebugFocus = DOMDebugFocus.Children[0];
                else
                    Beep();
            }
        }

        private void Beep()
        {
            Console.Beep();
        }

        /// <summary>
        /// Web browser and video controls get client-side counterparts. Every other object maps to
        /// itself, so GetClientObject caches it unchanged.
        /// </summary>
        public virtual object BuildClientObject(object serverobject)
        {
            var webBrowser = serverobject as ALBELOR.UI.Controls.WebBrowser;
            if (webBrowser != null)
                return new ClientWebBrowser(webBrowser);
            var videoControl = serverobject as VideoControl;
            if (videoControl != null)
                return new VideoBox(videoControl);
            return serverobject;
        }

        /// <summary>
        /// Depth-first search that returns the first element, in document order, whose object is
        /// the given reference.
        /// </summary>
        private static RUIElement GetObjectElement(RUIElement elem, object obj)
        {
            if (elem.Object == obj)
                return elem;
            if (elem.Children != null)
                foreach (RUIElement child in elem.Children)
                {
                    var found = GetObjectElement(child, obj);
                    if (found != null)
                        return found;
                }
            return null;
        }

        /// <summary>
        /// Redraws only the element showing the given object. Objects not found in the tree are
        /// ignored.
        /// </summary>
        public void Invalidate(object elementobject)
        {
            var element = GetObjectElement(RootElement, elementobject);
            if (element != null)
                InvalidateScreen(element);
        }

        /// <summary>
        /// Starts the worker when the constructor was told not to. A second call does nothing.
        /// </summary>
        public virtual void Run()
        {
            StartWorkerThread();
        }

        private RUIElement _MouseElement;

        /// <summary>
        /// Returns null for an element whose Session is null, so commands are not addressed to a
        /// detached element.
        /// </summary>
        public RUIElement MouseElement
        {
            get
            {
                if (_MouseElement != null && _MouseElement.Session != null)
                    return _MouseElement;
                return null;
            }
            set
            {
                _MouseElement = value;
            }
        }

        private string MouseElementName
        {
            get
            {
                return MouseElement.ObjString();
            }
        }

        /// <summary>
        /// The fallback target for commands: the focused element if there is one, otherwise the
        /// root.
        /// </summary>
        private RUIElement CommandElement
        {
            get
            {
                if (FocusTarget != null)
                    return FocusTarget;
                return RootElement;
            }
        }

        /// <summary>
        /// Set by HandleMouseDown on the nearest draggable ancestor and cleared by HandleMouseUp.
        /// </summary>
        public RUIElement DragElement;

        private RUIElement _HoverElement = null;
        private MouseCursor _Cursor = MouseCursor.Default;

        private RUIElement HoverElement
        {
            get { return _HoverElement; }
            set
            {
                if (value == _HoverElement)
                    return;
                _HoverElement = value;
            }
        }

        public virtual MouseCursor Cursor
        {
            get { return _Cursor; }
            set { _Cursor = value; }
        }

        /// <summary>
        /// Called for every mouse move. It picks a cursor from the hovered input kind, sends
        /// "mousemove" to the nearest ancestor that wants it, and shows a split cursor over split
        /// areas. While dragging, it moves the drag element by the change in the clamped offset.
        /// Example: with rail Left 50 and Right 30, a pointer 80 pixels left of the start is
        /// clamped to -50; if -40 was already applied, the element moves -10.
        /// </summary>
        public void HandleMouseMove()
        {
            var cursor = MouseCursor.Default;
            // Read-only elements keep the default cursor.
            if (MouseElement != null && !MouseElement.ReadOnly)
                switch (MouseElement.InputKind)
                {
                    case ALBELOR.UI.Elements.InputKinds.Check:
                    case ALBELOR.UI.Elements.InputKinds.Radio:
                    case ALBELOR.UI.Elements.InputKinds.Image:
                    case ALBELOR.UI.Elements.InputKinds.Button:
                    case ALBELOR.UI.Elements.InputKinds.Link:
                    case ALBELOR.UI.Elements.InputKinds.Toggle:
                    case ALBELOR.UI.Elements.InputKinds.Switch:
                    case ALBELOR.UI.Elements.InputKinds.UserDrop:
                    case ALBELOR.UI.Elements.InputKinds.Url:
                        cursor = MouseCursor.Hand;
                        break;
                    case ALBELOR.UI.Elements.InputKinds.Text:
                    case ALBELOR.UI.Elements.InputKinds.Drop:
                    case ALBELOR.UI.Elements.InputKinds.Date:
                        cursor = MouseCursor.IBeam;
                        break;
                }
            var target = MouseElement;
            for (var element = target; element != null; element = element.Parent)
            {
                if (element.WantsMouseMove)
                {
                    var cmd = new Command("mousemove");
                    cmd.IdElement = element.Path;
                    cmd.MousePos = MousePosition;
                    SendCommand(cmd);
                    break;
                }
            }
            // Only when no input cursor was chosen: the nearest split-drag ancestor picks
            // horizontal resizing when its rail allows left or right movement, and vertical
            // resizing otherwise.
            for (; cursor == MouseCursor.Default && target != null; target = target.Parent)
                if (target.Drag != null)
                    switch (target.Drag.Mode)
                    {
                        case DragModes.Split:
                            var resizeHorizontal = target.Drag.Rail.Left != 0 || target.Drag.Rail.Right != 0;
                            if (resizeHorizontal)
                                cursor = MouseCursor.SizeWE;
                            else
                                cursor = MouseCursor.SizeNS;
                            break;
                    }
            Cursor = cursor;
            if (DragElement != null)
            {
                int dx = MousePosition.X - StartPosition.X, dy = MousePosition.Y - StartPosition.Y;
                if (dx < -DragElement.Drag.Rail.Left)
                    dx = -DragElement.Drag.Rail.Left;
                if (dx > DragElement.Drag.Rail.Right)
                    dx = DragElement.Drag.Rail.Right;
                if (dy < -DragElement.Drag.Rail.Top)
                    dy = -DragElement.Drag.Rail.Top;
                if (dy > DragElement.Drag.Rail.Bottom)
                    dy = DragElement.Drag.Rail.Bottom;
                var deltaX = dx - DragDelta.X;
                var deltaY = dy - DragDelta.Y;
                switch (DragElement.Drag.Mode)
                {
                    case DragModes.Children:
                        DragElement.MoveChildren(deltaX, deltaY);
                        break;
                    case DragModes.Split:
                        DragElement.MoveSplitted(deltaX, deltaY);
                        break;
                    case DragModes.Self:
                        DragElement.Move(deltaX, deltaY);
                        break;
                }
                Update();
                DragDelta.X = dx;
                DragDelta.Y = dy;
            }
        }

        /// <summary>
        /// Clamped offset from the drag start that has already been applied. HandleMouseMove
        /// subtracts it to get the next step, and HandleMouseUp sends it as the final drag.
        /// </summary>
        private Point DragDelta;

        /// <summary>
        /// A zero delta is ignored. The wheel goes to the element under the mouse, or to the
        /// focused element when there is none.
        /// </summary>
        internal void HandleMouseWheel(int delta)
        {
            if (delta == 0) return;
            var target = MouseElement;
            if (target == null)
                target = FocusTarget;
            var cmd = new Command("mousewheel");
            if (target != null)
                cmd.IdElement = target.Path;
            cmd.DataInt = delta;
            SendCommand(cmd);
        }

        public Point MousePosition;
        protected Point StartPosition;

        /// <summary>
        /// Must run before the mouse handlers, because they read MousePosition and MouseElement.
        /// </summary>
        public void SetMousePositionAndElement(Point pos)
        {
            MousePosition = pos;
            MouseElement = RootElement.GetScreenElement(MousePosition);
        }

        /// <summary>
        /// Only the left button can start a drag. The element under the mouse and then its
        /// ancestors are tried, and the nearest one with a drag mode wins.
        /// </summary>
        public void HandleMouseDown(MouseButtonStates pressedButton)
        {
            if (pressedButton != MouseButtonStates.Left) return;
            StartPosition = MousePosition;
            DragElement = null;
            for (var target = MouseElement; target != null; target = target.Parent)
                if (StartDragOnTarget(target))
                    break;
        }

        protected void HandleMouseDoubleClick()
        {
            SendMouseCommand("doubleclick");
        }

        /// <summary>
        /// A drag that really moved sends one "drag" command with the total clamped offset.
        /// MousePosition is set to the start point during the send so the command records where the
        /// drag began, and is restored afterwards. Otherwise a left release within the jitter limit
        /// is a "click". A right release always sends "rightclick", even when the mouse moved.
        /// </summary>
        public void HandleMouseUp(MouseButtonStates releasedButton)
        {
            var moved = MouseMoved();

            if (DragElement != null && moved)
            {
                var oldPos = MousePosition;
                MousePosition = StartPosition;
                var cmd = new Command("drag");
                cmd.Point = DragDelta;
                SendCommand(cmd);
                MousePosition = oldPos;
                DragElement = null;
            }
            else
            {
                if (DragElement != null)
                { // weder gezogen, noch 'rauf, weg ist 2. klick
                    DragElement = null;
                }
                if (!moved)
                {
                    var click = releasedButton == MouseButtonStates.Left;
                    if (click && MouseElement != null)
                    {
                        SendMouseCommand("click");
                    }
                }
                if (releasedButton == MouseButtonStates.Right)
                    SendMouseCommand("rightclick");
            }
        }

        /// <summary>
        /// When true, text the server changed outside a "tc" focus message is offered to the
        /// control through FillUpText.
        /// </summary>
        public static bool AutoFill = false;

        /// <summary>
        /// Elements without drag settings or with DragModes.None refuse, so the search moves on to
        /// the parent. The offset starts at zero.
        /// </summary>
        private bool StartDragOnTarget(RUIElement target)
        {
            if (target.Drag == null || target.Drag.Mode == DragModes.None)
                return false;
            DragElement = target;
            DragDelta = new Point(0, 0);
            return true;
        }

        /// <summary>
        /// Sends the modifier keys held at this moment and the current field text together with the
        /// mouse command.
        /// </summary>
        private void SendMouseCommand(string name)
        {
            var cmd = new Command(name);
            cmd.Key = Control.ModifierKeys;
            SendCommand(cmd, true);
        }

        /// <summary>
        /// Adds the new container to the parent and brings it to the front, so it draws above
        /// existing children.
        /// </summary>
        internal IClientControlContainer CreateContainer(IClientControlContainer parent)
        {
            var container = CreateContainerInternal();
            parent.AddChild(container);
            parent.BringToFront(container);
            return container;
        }

        /// <summary>
        /// Hook for subclasses. The base version only logs and flushes the debug output.
        /// </summary>
        internal virtual void ShutDown()
        {
            Debug.WriteLine(this + " clientsession shutdown");
            Debug.Flush();
        }

        /// <summary>
        /// Routes a video command to the client VideoBox built for its owner. The owner gets this
        /// session first. Nothing happens when no VideoBox exists. SetPosition copies the reference
        /// box's position when there is one, and the flag actions treat any non-zero Position as
        /// true.
        /// </summary>
        public void VideoControlCommand(ALBELOR.UI.Controls.VideoControlCommand cmd)
        {
            var owner = cmd.Owner;
            owner.ClientSession = this;
            var videoBox = GetClientObject(owner) as VideoBox;
            if (videoBox == null)
                return;
            var refObject = cmd.RefObject;
            var refVideoBox = cmd.RefObject == null ? null : GetClientObject(refObject) as VideoBox;
            switch (cmd.Action)
            {
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.Play:
                    videoBox.Play();
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.Continue:
                    videoBox.Continue();
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.Pause:
                    videoBox.Pause();
                    videoBox.SendStatusUpdate();
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.Stop:
                    videoBox.Stop();
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.SetPosition:
                    var position = refVideoBox != null ? refVideoBox.GetPosition() : cmd.Position;
                    videoBox.SetPosition(position);
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.SetPositionScaled:
                    videoBox.SetPositionScaled(cmd.Position);
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.SetPositionScaledRelative:
                    videoBox.SetPositionScaledRelative(cmd.Position);
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.SetDecodeForPreview:
                    videoBox.SetDecodeForPreview(cmd.Position != 0d);
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.MarkPosition:
                    videoBox.MarkPosition();
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.SetPositionRelativeToMark:
                    videoBox.SetPositionRelativeToMark(cmd.Position);
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.SetUpsideDown:
                    videoBox.SetUpsideDown(cmd.Position != 0d);
                    break;
                case ALBELOR.UI.Controls.VideoControlCommand.Actions.StatusUpdate:
                    videoBox.SendStatusUpdate();
                    break;
            }
        }

        /// <summary>
        /// Converts WinForms button flags bit by bit; several buttons can be set at once.
        /// </summary>
        public static MouseButtonStates GetMouseButtonState(MouseButtons mouseButtons)
        {
            var state = MouseButtonStates.None;
            if ((mouseButtons & MouseButtons.Left) != 0)
                state |= MouseButtonStates.Left;
            if ((mouseButtons & MouseButtons.Middle) != 0)
                state |= MouseButtonStates.Middle;
            if ((mouseButtons & MouseButtons.Right) != 0)
                state |= MouseButtonStates.Right;
            return state;
        }

        /// <summary>
        /// Static, so print jobs from all sessions share one FIFO and one printing thread.
        /// </summary>
        private static Queue<RawPrintJob> RawPrintJobQueue = new Queue<RawPrintJob>();

        /// <summary>
        /// Null jobs are ignored. A printing thread is started only when the queue was empty before
        /// this job. The thread checks for emptiness under the same lock, so a job is never left
        /// waiting without a thread and two threads never run at once.
        /// </summary>
        public void RawPrint(RawPrintJob job)
        {
            if (job == null)
                return;
            Monitor.Enter(RawPrintJobQueue);
            try
            {
                var pos = RawPrintJobQueue.Count;
                if (pos == 0)
                {
                    Debug.WriteLine("starting new rawprint job queue");
                    ThreadPool.QueueUserWorkItem(_ => PrintRawPrintJobs()); // thread closed if queue empty
                }
                Debug.WriteLine("adding new entry with " + job.Bytes.Length + " bytes for " + job.PrinterName + " to queue at pos " + pos);
                RawPrintJobQueue.Enqueue(job);
            }
            finally
            {
                Monitor.Exit(RawPrintJobQueue);
            }
        }

        /// <summary>
        /// Raw bytes for one printer, plus a pause to keep after sending.
        /// </summary>
        [Serializable]
        public class RawPrintJob
        {
            public byte[] Bytes;
            public string PrinterName;
            public TimeSpan WaitingTime = TimeSpan.Zero;

            public RawPrintJob(string printername, byte[] bytes, TimeSpan waitingTime)
            {
                PrinterName = printername;
                Bytes = bytes;
                WaitingTime = waitingTime;
            }
        }

        /// <summary>
        /// Takes jobs in order under the lock but sends them outside it, so RawPrint is not blocked
        /// during printing. After each job it sleeps for that job's waiting time. An error is
        /// logged and the next job follows. The thread ends when it finds the queue empty.
        /// </summary>
        private object PrintRawPrintJobs()
        {
            Debug.WriteLine("raw print job queue thread started");
            while (true)
            {
                try
                {
                    RawPrintJob job = null;
                    Monitor.Enter(RawPrintJobQueue);
                    try
                    {
                        var count = RawPrintJobQueue.Count;
                        if (count <= 0)
                        {
                            Debug.WriteLine("raw print queue empty - end print thread.");
                            return null; // end thread
                        }
                        Debug.WriteLine("dequeuing job out of " + count);
                        job = RawPrintJobQueue.Dequeue();
                    }
                    finally
                    {
                        Monitor.Exit(RawPrintJobQueue);
                    }
                    var printer = new RawPrinter(job.PrinterName);
                    Debug.WriteLine("send " + job.Bytes.Length + " bytes to " + job.PrinterName);
                    printer.SendBytesToPrinter(job.Bytes);
                    if (job.WaitingTime != TimeSpan.Zero)
                    {
                        Debug.WriteLine("wait " + job.WaitingTime.TotalSeconds + "s");
                        Thread.Sleep(job.WaitingTime);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine("Error while printing job: " + e);
                }
            }
        }

        /// <summary>
        /// Cursor kinds are told apart only by reference. The platform subclass maps each instance
        /// to a real cursor.
        /// </summary>
        public class MouseCursor
        {
            public static MouseCursor Default = new MouseCursor();
            public static MouseCursor Hand = new MouseCursor();
            public static MouseCursor IBeam = new MouseCursor();
            public static MouseCursor SizeWE = new MouseCursor();
            public static MouseCursor SizeNS = new MouseCursor();
        }

        public bool LogoffOnShutdown = false;
    }
}
