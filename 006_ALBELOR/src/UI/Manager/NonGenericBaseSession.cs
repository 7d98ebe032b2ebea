/*
 * Routes each HTTP request of a client session by its command name to handlers for UI calls,
 * images, uploads, downloads, content and data, and otherwise serves the root page. UI calls are
 * serialized on _LockObject. Each call carries an id, and a repeated id gets the stored response
 * back instead of being run again. Each action in a call becomes a Command, filled from the
 * action's named parameters, and goes to SendCommand, which subclasses override. The reply text is
 * whatever GetTransformedMessages returns once the actions are handled. Culture, Language and
 * DateComponentOrder are kept in step through the Culture setter.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using ALBELOR.Drawing;
using ALBELOR.MQ;
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.Sys.Extensions;
using ALBELOR.UI.Scripting;
using ALBELOR.UI.Web;

using System.Diagnostics;

namespace ALBELOR.UI.Manager
{
    /// <summary>
    /// Subclasses supply GetTransformedMessages, HandleGotoHash, GetImage and GetContent, and act
    /// on commands by overriding SendCommand, which does nothing here.
    /// </summary>
    public abstract class BaseSession : SimpleSession
    {
        /// <summary>
        /// Id of the last call handed to HandleCallPrimary; a request with the same id is answered
        /// from _LastResponse instead of being run again.
        /// </summary>
        protected int _LastHandledCallId = 0;
        /// <summary>
        /// Monitor for call handling: it is locked around calls and uploads, pulsed after each
        /// call, and waited on by duplicate calls and by HandleActions when a worker thread exists.
        /// </summary>
        protected object _LockObject = new object();
        /// <summary>
        /// Response of the call with id _LastHandledCallId; null while that call is still running
        /// or after it failed.
        /// </summary>
        private ALBELOR.Net.HttpResponse _LastResponse;
        internal int MinVersionForCommands;

        /// <summary>
        /// Latest client size: taken from the startup info, then replaced by each resize action and
        /// by a runapp whose startup info carries a different one.
        /// </summary>
        public Command.ResizeInformation ResizeInformation;

        [Obsolete]
        public Size MinSize = Application.MinSize;

        public string RootURL;
        public string StaticRootURL;
        public string StaticRootPath;
        public bool Embedded;
        public string UserAgent;
        /// <summary>
        /// Milliseconds HandleUpload sleeps on each upload request when above zero; static, so it
        /// applies to all sessions.
        /// </summary>
        public static int UploadDelay;
        /// <summary>
        /// Uploads by transfer id; GetFileUpload reads and fills it under a lock on the dictionary
        /// itself.
        /// </summary>
        public Dictionary<int, FileUpload> FileUploads = new Dictionary<int, FileUpload>();
        /// <summary>
        /// Filled lazily from the thread's UI culture on first read of Culture.
        /// </summary>
        private CultureInfo _Culture = null;
        /// <summary>
        /// Cached from Culture and reset to Undefined whenever Culture is set.
        /// </summary>
        private Languages _Language = Languages.Undefined;
        protected string _MachineId;

        public SessionStartupInfo StartupInfo;

        public abstract string GetTransformedMessages();

        /// <summary>
        /// info may be null, in which case StartupInfo and ResizeInformation start as null.
        /// </summary>
        public BaseSession (SessionStartupInfo info = null)
            :base(info)
        {
            StartupInfo = info;
            ResizeInformation = info?.ResizeInfo;
        }

        /// <summary>
        /// Dispatches on the command name; a null returned by a handler is passed on unchanged.
        /// </summary>
        public override HttpResponse ExecRequest(HttpRequest request)
        {
            var cmd = request.CommandName;
            switch (cmd)
            {
                case "call": return HandleCall(request);
                case "img": return HandleImage(request);
                case "upload": return HandleUpload(request);
                case "download": return HandleDownload(request);
                case "content":
                    var result = HandleContent(request);
                    return result;
                case "data":
                    return HandleData(request);

                // force reconnect of all sessions
                case "reconnect":
                    // return the index response, without current session
                    return Server.RedirectResponse(request, this, null, false);

                default:
                    // An empty command, or a custom handler that returns null, resets the session,
                    // records the user agent and serves the root page built for it.
                    var resp = string.IsNullOrEmpty(cmd) ? null : HandleCustomRequest(request);
                    if (resp == null)
                    {
                        ResetSession();
                        UserAgent = request.UserAgent;
                        return new HttpResponse(GetRootPage(), request.AcceptCompression);
                    }
                    else
                        return resp;
            }
        }

        protected virtual string GetRootPage () => HTMLAdapter.GetRootPage(UserAgent, null, null);

        public virtual HttpResponse HandleCustomRequest(HttpRequest request) => null;

        protected virtual void ResetSession() { }

        protected abstract void HandleGotoHash (Command cmd, int id);


        /// <summary>
        /// Clears the remembered id, so the next call with a nonzero id is run rather than answered
        /// from _LastResponse.
        /// </summary>
        public void ResetCallId ()
        {
            _LastHandledCallId = 0;
        }

        /// <summary>
        /// Runs a UI call under _LockObject. The id and the client time come from the second and
        /// third command parts, and each is 0 when it can't be parsed. Example: ids 5 and then 5
        /// again, where the second request skips HandleCallPrimary and returns the response kept
        /// from the first. A duplicate can get in while _LastResponse is still null, because
        /// HandleActions may wait on the same monitor, which releases the lock. It then waits until
        /// the PulseAll below.
        /// </summary>
        private HttpResponse HandleCall(HttpRequest request)
        {
            var start = DateTime.UtcNow;
            HttpResponse response = null;
            lock (_LockObject)
            {
                try
                {
                    // Stays true for the whole call and is cleared in the outer finally even when
                    // the call throws.
                    HandlingCall = true;
                    int.TryParse(request.CommandPart(1), out int id);
                    int.TryParse(request.CommandPart(2), out int time);
                    if (_LastHandledCallId == id)
                    {
                        // resend previous response
                        if (_LastResponse == null)
                            Monitor.Wait(_LockObject);
                    }
                    else
                    {
                        // The id is recorded and the old response dropped before running, so a
                        // duplicate arriving mid-run waits instead of getting the previous call's
                        // response.
                        _LastHandledCallId = id;
                        _LastResponse = null;
                        try
                        {
                            _LastResponse = HandleCallPrimary(request, id);
                        }
                        catch
                        {
                            // A failed call is run again when the client resends its id.
                            _LastHandledCallId = 0;
                            throw;
                        }
                        finally
                        {
                            // Wakes waiting duplicates whether the call succeeded or threw.
                            Monitor.PulseAll(_LockObject);
                        }
                    }
                    response = _LastResponse;
                    if (Logger != null)
                    {
                        var end = DateTime.UtcNow;
                        var totalMs = (int)(end - start).TotalMilliseconds;
                        var contentLen = _LastResponse == null ? 0 : _LastResponse.ContentBytes.Length;
                        // Tab-separated line holding the client time, the server milliseconds and
                        // the response byte length, e.g. "L\t1200\tT\t35\tC\t842".
                        var info = "L\t" + time + "\tT\t" + totalMs + "\tC\t" + contentLen;
                        Logger.LogEvent(LogEvents.Message, info);
                    }
                }
                finally
                {
                    HandlingCall = false;
                    
                    // Still inside the lock: a Session flagged NeedsRefresh notifies its client
                    // once the call is done.
                    if (this is Session session && session.NeedsRefresh)
                    {
                        var res = session.NotifyClient();
                        Trace.WriteLine("needs refresh after handling call with client notify: " + res);
                    }
                }
            }
            // Taken inside the lock, so a later call cannot replace it before it is returned.
            return response;
        }

        /// <summary>
        /// Wraps the reply text for the request body's actions in a response compressed as the
        /// client accepts.
        /// </summary>
        private HttpResponse HandleCallPrimary(HttpRequest request, int callid)
        {
            var actions = request.ContentActions;
            var content = HandleActions(request, callid, actions);
            var result = new HttpResponse(content, request.AcceptCompression);
            return result;
        }

        /// <summary>
        /// Runs actions from outside the HTTP call path with call id 0, under the same lock and
        /// HandlingCall flag as HandleCall. It stores no response and leaves _LastHandledCallId as
        /// it is.
        /// </summary>
        public string HandleActionsWithLock (HttpRequest request, IList actions)
        {
            lock (_LockObject)
            {
                HandlingCall = true;
                try
                {
                    return HandleActions(request, 0, actions);
                }
                finally
                {
                    HandlingCall = false;
                }
            }
        }

        /// <summary>
        /// Both callers hold _LockObject, which Monitor.Wait needs. With no actions the pending
        /// messages are returned at once. Otherwise each action is handled in order, and when
        /// HasWorkerThread is set the thread waits until the monitor is pulsed, with the lock
        /// released meanwhile.
        /// </summary>
        private string HandleActions(HttpRequest request, int callid, IList actions)
        {
            if (actions != null && actions.Count > 0)
            {
                foreach (HttpAction action in actions)
                    HandleAction(action, request, callid);

                if (HasWorkerThread)
                {
                    // wait until timer has finished
                    Monitor.Wait(_LockObject);
                }
            }
            return GetTransformedMessages();
        }

        /// <summary>
        /// Turns one client action into a Command and sends it. An action without a name is
        /// dropped, and "log" only writes its msg to the trace.
        /// </summary>
        private void HandleAction(HttpAction action, HttpRequest request, int callid)
        {
            var name = action["name"];
            if (name == null)
                return;

            // Lowercased so the cases below match whatever case the client sends.
            name = name.ToLower();
            if (name == "log")
            {
                var msg = action["msg"];
                if (msg != null)
                    System.Diagnostics.Trace.Write(msg);
                return;
            }
            // Fields read for every action; integers missing from the action default to 0, so an
            // action without x and y gets MousePos (0,0).
            var cmd = new Command(name)
            {
                IdElement = action["id"],
                Text = action["text"],
                UID = action.IntVal("uid", 0),
                Version = action.IntVal("v", 0),
                UserInitiated = true,
                IDRequest = callid,
                Refresh = false, 
                MousePos = new Point(action.IntVal("x", 0), action.IntVal("y", 0)),
                MouseButtonState = (MouseButtonStates)action.IntVal("but", 0),
                Tag = action["tag"],
                CustomData = action["customdata"],
            };

            // touch and refresh by default, otherwise function handling will not update
            var touchAndRefresh = true;

            // handle specific parameters
            switch (name)
            {
                case "click":
                case "rightclick":
                case "keydown":
                    // The key code is read for click and rightclick as well as keydown.
                    cmd.Key = (System.Windows.Forms.Keys)action.IntVal("keycode", 0);
                    break;

                case "focus":
                    cmd.FocusVersion = action.IntVal("fv", 0);
                    break;

                case "mousewheel":
                    cmd.Data = action.IntVal("delta", 0);
                    break;

                case "drag":
                case "rightdrag":
                    cmd.Point = new Point(action.IntVal("dx", 0), action.IntVal("dy", 0));
                    break;

                case "resize":
                    // Stored on both the command and the session, with the size already raised to
                    // Application.MinSize by GetResizeInformation.
                    ResizeInformation = cmd.ResizeInfo = GetResizeInformation(action);
                    break;

                case "runapp":
                    // The machine id is kept before the startup info replaces the session's own
                    // info and root URL.
                    _MachineId = action["machineid"];

                    var info = GetSessionStartupInfoFromRunAppAction(action, request);

                    if (info != null)
                    {
                        StartupInfo = info;
                        // The session adopts the new resize information only when the startup info
                        // carries a different one.
                        if (ResizeInformation != StartupInfo.ResizeInfo)
                        {
                            Trace.WriteLine($"copy resize information into session {info.ResizeInfo.Rect}");
                            ResizeInformation = StartupInfo.ResizeInfo;
                        }

                        RootURL = info.RootURL;
                    }
                    Trace.WriteLine($"runapp in session {GetHashCode()} with {RootURL} culture:{info?.Culture}/{info?.CultureOverride}");
                    break;

                case "stopapp":
                    // The session is terminated here, and the stopapp command is still sent below.
                    Terminate();
                    break;

                case "uploadstart":
                    // Creates the entry for the transfer id if it is absent, so later upload
                    // requests with that tid find it.
                    cmd.Data = GetFileUpload(action.IntVal("tid", 0), true);
                    break;

                case "refresh":
                    cmd.Refresh = true;
                    // For refresh and pull, Touch gets false instead of true.
                    touchAndRefresh = false;
                    break;

                case "pull":
                    touchAndRefresh = false;
                    break;

                case "responsefromurl":
                    if (!(cmd.Data is Command.ResponseFromUrlData))
                        cmd.Data = new Command.ResponseFromUrlData(action["tid"], action["response"]);
                    break;

                case "loadedjs":
                    cmd.Data = action["url"];
                    break;

                case "stylesloaded":
                    cmd.Data = action["idstyles"];
                    break;

                case "touchstart":
                case "touchmove":
                case "touchend":
                    // Prefix t holds the current touch points and s the starting points; each is
                    // null when its count key is missing.
                    cmd.Touch = ParseTouchInfo(action, "t");
                    cmd.TouchStart = ParseTouchInfo(action, "s");
                    break;

                case "draginfo":
                    cmd.DragItems = ParseDragItems(action);
                    break;

                case "gotohash":
                    // The subclass handles the hash before the command itself is sent.
                    HandleGotoHash(cmd, action.IntVal("hash", 0));
                    break;

                case "nfctag":
                    cmd.Object = action["tag"];
                    break;

                case "nfctagwrite":
                    cmd.Object = action["result"];
                    break;

                case "btdiscover":
                    cmd.Object = new BluetoothInfo { Name = action["devname"], Address = action["address"] };
                    break;

                case "btdata":
                    cmd.Object = new BluetoothInfo { Address = action["address"], Data = action["content"] };
                    break;

                case "bterror":
                    cmd.Object = new BluetoothInfo { Address = action["address"], Data = action["error"] };
                    break;

                default:
                    // Names without a case here let subclasses read further parameters.
                    ParseActionParameters(cmd, action);
                    break;
            }
            // Touch happens only while the session runs, but the command is sent either way.
            if (_Running)
                Touch(touchAndRefresh);

            SendCommand(cmd);
        }

        /// <summary>
        /// Returns null for a null action. standalone is true only for the exact string "true", and
        /// the machine id is read only for the trace line.
        /// </summary>
        public static SessionStartupInfo GetSessionStartupInfoFromRunAppAction (HttpAction runApp, HttpRequest request)
        {
            if (runApp == null) return null;
            // parent and rooturl can be different. 
            // The root url is the place where the content is loaded from when the parent page is the WebStart.htm
            var rootUrl = runApp["rooturl"];
            var parent = runApp["parenturl"];
            var divId = runApp["embeddivid"];
            var standalone = runApp["standalone"] == "true";
            var lang = runApp["language"];
            var machineid = runApp["machineid"];
            var resize = GetResizeInformation(runApp);
            Trace.WriteLine($"runapp {request.Hash} rooturl:{rootUrl} parenturl:{parent} divid:{divId} standalone:{standalone} language:{lang} machined:{machineid}");
            var info = new SessionStartupInfo (request, divId, standalone, rootUrl, parent, lang, resize);
            return info;
        }

        /// <summary>
        /// Hook for actions without their own case in HandleAction; empty here.
        /// </summary>
        protected virtual void ParseActionParameters(Command cmd, HttpAction action)
        {
        }


        /// <summary>
        /// Missing width and height read as 0 and a missing ratio as 1. Each side is raised to at
        /// least Application.MinSize, so with a minimum of 800x600 a 1024x400 request becomes
        /// 1024x600.
        /// </summary>
        private static Command.ResizeInformation GetResizeInformation(HttpAction action)
        {
            var width = action.IntVal("width", 0);
            var height = action.IntVal("height", 0);
            var ratio = action.FloatVal("ratio", 1f);

            var rect = new Rectangle(0, 0, width, height);

            // not below mimimal resolution
            var min = Application.MinSize;
            if (rect.Width < min.Width) rect.Width = min.Width;
            if (rect.Height < min.Height) rect.Height = min.Height;

            return new Command.ResizeInformation(rect, Rail.None, ratio);
        }

        /// <summary>
        /// Returns null when the count key (e.g. tcount) is absent. Its value is not used
        /// otherwise, since points are read until an id is missing. mc and the window keys carry no
        /// prefix, so the t and s infos get the same values.
        /// </summary>
        private static TouchInformation ParseTouchInfo(HttpAction action, string prefix)
        {
            if (action[prefix + "count"] == null)
                return null;
            var positions = ParseTouchPositions(action, prefix).ToList();
            var info = new TouchInformation(positions)
            {
                MoveCount = action.IntVal("mc", 0),
                Window = new Rectangle(action.IntVal("left", 0), action.IntVal("top", 0), action.IntVal("width", 0), action.IntVal("height", 0))
            };
            return info;
        }

        /// <summary>
        /// Yields points lazily for i = 0, 1, … until prefix+"id"+i is missing; with prefix t that
        /// means tid0, tx0, ty0, then tid1, and so on. A gap in the ids ends the list. Logical and
        /// device positions are set to the same point.
        /// </summary>
        private static IEnumerable<TouchPosition> ParseTouchPositions(HttpAction action, string prefix)
        {
            for (int i = 0; ; i++)
            {
                var id = action[prefix + "id" + i];
                if (id == null)
                    break;

                var pos = new Point(action.IntVal(prefix + "x" + i, 0), action.IntVal(prefix + "y" + i, 0));

                yield return new TouchPosition() { Id = id, Position = pos, DevicePosition = pos };
            }
        }

        /// <summary>
        /// Reads id0/op0, id1/op1, … until an id is missing. Returns null rather than an empty list
        /// when id0 is absent, and throws when an op is missing or can't be parsed, ignoring case,
        /// as a DragItem.Operations value.
        /// </summary>
        private static List<DragItem> ParseDragItems(HttpAction action)
        {
            List<DragItem> result = null;
            for (int i = 0; ; i++)
            {
                var id = action["id" + i];
                if (id == null)
                    break;

                var op = action["op" + i];
                var drag = Enum.TryParse(op, true, out DragItem.Operations operation);
                if (!drag) throw new Exception("error parsing drag action " + op);

                if (result == null) result = new List<DragItem>();
                result.Add(new DragItem() { ID = id, Operation = operation });
            }
            return result;
        }

        /// <summary>
        /// StartupInfo is null for a session constructed without info until a runapp action sets
        /// it.
        /// </summary>
        public string ParentURL
        {
            get { return StartupInfo.ParentURL; }
        }

        public override void SendCommand(Command cmd)
        {
        }

        /// <summary>
        /// Looks up an upload by transfer id while holding a lock on FileUploads. With create set,
        /// a new entry is added when none exists; otherwise an unknown id gives null.
        /// </summary>
        public FileUpload GetFileUpload(int idTransfer, bool create)
        {
            lock (FileUploads)
            {
                FileUploads.TryGetValue(idTransfer, out FileUpload upload0);
                if (upload0 == null && create)
                {
                    upload0 = new FileUpload();
                    FileUploads.Add(idTransfer, upload0);
                }
                return upload0;
            }
        }

        /// <summary>
        /// Called repeatedly for one upload request. The first call, with request.Object still
        /// null, creates or finds the transfer and records the total size. Calls before the request
        /// is ready update the progress and return null. The final call parses the content and
        /// sends an uploadfile command under _LockObject. Requests on sessions that aren't
        /// ISession, or without a header action, are cancelled.
        /// </summary>
        private HttpResponse HandleUpload(HttpRequest request)
        {
            var session = this as ISession;

            if (session == null || request.HeaderAction == null)
            {
                request.Cancel();
                return null;
            }

            if (UploadDelay > 0)
                Thread.Sleep(UploadDelay);

            var upload = request.Object as FileUpload;
            var id = request.HeaderAction.IntVal("tid", 0);
            // Only the first call may create the entry; later calls for an unknown tid are
            // cancelled.
            var idTransfer = GetFileUpload(id, upload == null);
            if (idTransfer == null)
            {
                request.Cancel();
                return null;
            }

            // start new file upload 
            if (upload == null)
            {
                request.Object = idTransfer;
                idTransfer.Total = request.Content.Size;
            }

            if (!request.Ready)
            {
                // update transfer progress
                idTransfer.Transferred = request.Content.Length;
                return null;
            }

            // Progress is set to the full size before parsing.
            idTransfer.Transferred = idTransfer.Total;
            lock (_LockObject)
            {
                var idGUI = request.HeaderAction["id"];

                idTransfer.Parse(request.Content);

                var cmd = new Command("uploadfile") { IdElement = idGUI, Text = idTransfer.FileName, Data = idTransfer, Refresh = false, Resync = false };
                if (cmd.Accept) cmd.Accept = false; // for the time being
                SendCommand(cmd);

                // The upload request itself is answered with an empty, uncompressed body.
                var result = new HttpResponse(string.Empty, HttpCompressionModes.None);
                return result;
            }
        }

        /// <summary>
        /// Serves a cached image by the numeric id in the command as JPEG or PNG, depending on
        /// IsJPG, with unlimited expiry. Null when the image or its bytes are missing.
        /// </summary>
        private HttpResponse HandleImage(HttpRequest request)
        {
            int id = request.CommandPartInt();
            CacheImage cachedImage = GetImage(id);
            if (cachedImage == null)
                return null;

            byte[] content = cachedImage.Bytes;
            if (content == null)
                return null;
            HttpResponse response = new HttpResponse()
            {
                ContentType = cachedImage.IsJPG ? "image/jpeg" : "image/png",
                ContentBytes = content,
                Expires = HttpResponse.ExpiresUnlimited,
            };
            return response;
        }

        /// <summary>
        /// Returns an HTML page about the content, not the content itself. Video MIME types get a
        /// video page pointing to RootURL plus the content path, and other types get a download
        /// page in the session language.
        /// </summary>
        private HttpResponse HandleDownload(HttpRequest request)
        {
            int id = request.CommandPartInt();
            var content = GetContent(id);
            if (content == null)
                return null;

            // The name is HTML-encoded here and then URL-encoded in ContentPath, so a&b.txt with
            // id 7 gives content.7/a%26amp%3Bb.txt.
            var filename = WebUtility.HtmlEncode(content.SaveAsName);

            // get url to the dowloadable content
            var contentPath = ContentPath (id, filename);

            string data;
            if (MimeTypeMapper.IsVideo(content.MimeType))
                data = HTMLAdapter.GetVideoPage((RootURL ?? string.Empty) + contentPath, filename, content.MimeType);
            else
                data = HTMLAdapter.GetDownloadPage(contentPath, filename, Language);

            return new HttpResponse(data, request.AcceptCompression);
        }

        /// <summary>
        /// e.g. id 7 gives content.7.
        /// </summary>
        internal static string ContentPath (int id)
        {
            return "content." + id;
        }

        internal static string ContentPath(int id, string filename)
        {
            return ContentPath(id) + "/" + WebUtility.UrlEncode(filename);
        }

        public abstract CacheImage GetImage(int id);

        public abstract IMimeContent GetContent(int id);

        /// <summary>
        /// Serves the content bytes themselves through AddMimeContent; null for an unknown id.
        /// </summary>
        private HttpResponse HandleContent(HttpRequest request)
        {
            Trace.WriteLine($"{DateTime.Now} handle content {request.FullRequestLine} ip:{request.RemoteIP}");

            int id = request.CommandPartInt();
            var content = GetContent(id);
            if (content == null)
                return null;

            var response = new HttpResponse();
            response.AddMimeContent(request, content);
            return response;
        }

        protected virtual HttpResponse HandleData (HttpRequest request) => null;

        /// <summary>
        /// The getter caches the thread's UI culture on first read. Setting it clears the cached
        /// Language, applies the culture to the current thread and recomputes DateComponentOrder.
        /// </summary>
        public virtual CultureInfo Culture
        {
            get { return _Culture ?? (_Culture = Thread.CurrentThread.CurrentUICulture); }
            set {
                _Culture = value;
                _Language = Languages.Undefined;
                SetThreadCulture ();
                DateComponentOrder = DateTimeParsePatterns.GetOrderForCulture (value);
            }
        }

        /// <summary>
        /// Derived from Culture on demand and cached. Setting Undefined picks
        /// Local.CurrentLanguage, and every set goes through Culture, which resets the cache.
        /// </summary>
        public Languages Language
        {
            get
            {
                if (_Language == Languages.Undefined)
                    _Language = Local.GetCultureLanguage(Culture);

                return _Language;
            }

            set
            {
                if (value == Languages.Undefined)
                    value = Local.CurrentLanguage;

                var culture = Local.GetLanguageCulture(value);
                Culture = culture;
            }
        }

        public DateTimeParsePatterns.DateComponentOrder DateComponentOrder { get; private set; }

        /// <summary>
        /// lazy is passed straight through to Local.SetCurrentThreadCulture.
        /// </summary>
        protected void SetThreadCulture(bool lazy = false) => Local.SetCurrentThreadCulture(Culture, lazy);
    }
}
