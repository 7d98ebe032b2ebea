/*
 * Turns an incoming run-app request into a SessionStartupInfo, gives sessions their id, hash,
 * expiry times and client notification, and manages one external VNC helper process. FromRunApp
 * reads the run-app parameters and the HTTP request and fills the startup info. A SimpleSession
 * constructor then takes its hash, security flag and request details from that info. Poll stores a
 * callback that NotifyClient later invokes once. Touch moves the link and session expiry times
 * forward, and Terminate sets both to the current time.
 */
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.Web;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;

namespace ALBELOR.UI.Manager
{
    /// <summary>
    /// Plain data carrier filled by FromRunApp and passed to the SimpleSession constructor, which
    /// reads Secure, SessionHash and Request from it.
    /// </summary>
    public class SessionStartupInfo
    {
        public string Name;
        public string ClientIP;
        public string ServerIP;
        public string UserAgent;
        public CultureInfo Culture;
        public CultureInfo CultureOverride;
        public Command.ResizeInformation ResizeInfo;
        public string RequestLine;
        public string Tag;
        public string Host;
        public string RootURL;
        public string ParentURL;
        public string EmbedDivId;
        public bool StandAlone;
        public bool Secure;
        public string SessionHash;
        public string MachineID;
        public bool SupportsWebSocket;
        public HttpRequest Request;
        public bool DisableFlux;
        public Server WebServer;
        public IArguments Arguments;
        public IArguments AppContainerArguments;
        public string RedirectURL;

        /// <summary>
        /// Returns null for an empty value; otherwise only the first comma-separated entry is used.
        /// </summary>
        static private CultureInfo ParseLanguage(string language)
        {
            if (String.IsNullOrEmpty(language))
                return null;

            var a = language.Split(',');

            language = a[0];

            // A regional code such as "de-DE", or any list with more than one entry, goes straight
            // to CreateSpecificCulture; a bare code such as "fr" is mapped through LanguageInfo
            // and Local.
            if (language.Contains('-') || a.Length > 1)
                return CultureInfo.CreateSpecificCulture(language);

            return Local.GetLanguageCulture((Languages) LanguageInfo.FromCode(language));
        }

        /// <summary>
        /// Returns null when there is no run-app action. Parameters are read by name, and the two
        /// boolean flags are true only when the value is exactly "true".
        /// </summary>
        static public SessionStartupInfo FromRunApp(HttpAction runApp, HttpRequest request)
        {
            if (runApp == null)
                return null;
            var siteUrl = runApp["rooturl"];
            var parentUrl = runApp["parenturl"];
            var embedDivId = runApp["embeddivid"];
            var standAlone = runApp["standalone"] == "true";
            var language = runApp["language"];
            var machineId = runApp["machineid"];
            var argumentsString = runApp["arguments"];
            var supportsWebsocket = runApp["supportswebsocket"] == "true";

            var resizeInfo = GetResizeInformation(runApp);

            Trace.WriteLine($"runapp {request.Hash} ip:{request.RemoteIP} rooturl:{siteUrl} parenturl:{parentUrl} divid:{embedDivId} standalone:{standAlone} language:{language} machined:{machineId} ws:{supportsWebsocket} appcontainerargs:{argumentsString}");

            // Host defaults to the request's real host and is replaced by the host part of the
            // Origin header when that header is present and not the literal "null".
            var host = request.RealHost;
            var origin = request.GetHeaderVal(HttpHeaderFields.Origin);

            if (String.IsNullOrEmpty(origin) || origin == "null")
                Trace.WriteLine($"no host for origin {origin} from {request.RemoteIP} for {request.Hash}");
            else
                host = new Uri(origin).Host;

            string requestLine;

            IArguments args;

            // Without a parent URL, the request line and arguments come from the HTTP request
            // itself; with one, both come from the embedding page's URL.
            if (String.IsNullOrEmpty(parentUrl))
            {
                Trace.WriteLine("no parenturl from " + request.RemoteIP + " for " + request.Hash);
                requestLine = request.FullRequestLine;
                args = request.Arguments;
            }
            else
            {
                // Everything from the last '#' is dropped first, so a fragment never reaches the
                // query arguments: "/page?a=1#top" becomes "/page?a=1".
                var hashIndex = parentUrl.LastIndexOf('#');

                if (hashIndex >= 0)
                    parentUrl = parentUrl.Substring(0, hashIndex);

                requestLine = parentUrl;

                // The query after the first '?' becomes the arguments and is removed from
                // ParentURL: "/page?a=1" gives arguments "a=1" and ParentURL "/page", while
                // RequestLine keeps "/page?a=1".
                var qmarkPos = parentUrl.IndexOf("?");

                args = new HttpAction(qmarkPos >= 0 ? parentUrl.Substring(qmarkPos + 1) : null);

                parentUrl = qmarkPos >= 0 ? parentUrl.Substring(0, qmarkPos) : parentUrl;
            }

            var startupInfo = new SessionStartupInfo
            {
                MachineID = machineId,
                RequestLine = requestLine,
                Arguments = args,
                AppContainerArguments = new HttpAction(argumentsString),
                Request = request,
                ParentURL = parentUrl,
                ResizeInfo = resizeInfo,
                Name = request.CommandName,
                ClientIP = request.RemoteIP,
                ServerIP = request.LocalIP,
                Host = host,
                UserAgent = request.UserAgent,
                Culture = request.GetCultureFromAcceptLanguage(),
                CultureOverride = ParseLanguage(language),
                Tag = request.Tag,
                Secure = request.SecureWithProxy,
                EmbedDivId = embedDivId,
                StandAlone = standAlone,
                SupportsWebSocket = supportsWebsocket,
                SessionHash = request.Hash,
                RootURL = siteUrl
            };

            return startupInfo;
        }

        /// <summary>
        /// Missing width and height default to 0 and a missing ratio to 1; the rectangle always
        /// starts at the origin.
        /// </summary>
        static public Command.ResizeInformation GetResizeInformation(HttpAction action)
        {
            var size = new Rectangle(0, 0, action.IntVal("width", 0), action.IntVal("height", 0));
            var ratio = action.FloatVal("ratio", 1);
            return new Command.ResizeInformation(size, ratio);
        }
    }

    /// <summary>
    /// Base for sessions: subclasses implement request handling and command sending, while this
    /// class keeps id, hash, expiry times and the pending poll callback.
    /// </summary>
    public abstract class SimpleSession : ISimpleSession
    {
        public ILogger Logger;

        /// <summary>
        /// Shared by all sessions; Interlocked.Increment in the constructor gives each new session
        /// a distinct id, starting at 1, even when sessions are created on several threads.
        /// </summary>
        private static int _LastSessionId = 0;

        protected Action _PollCallback;
        protected bool HandlingCall;
        public bool Secure { get; set; }

        public void SetLogger(ILogger logger)
        {
            Logger = logger;
        }

        public static string BuildSessionHash()
        {
            return Guid.NewGuid().ToString("N");
        }

        protected bool _Running = true;
        private DateTime _CreationTime = DateTime.Now;
        protected DateTime _LinkExpires = DateTime.Now;
        protected DateTime _SessionExpires = DateTime.Now;
        private int _LinkTimeOut;
        private int _SessionTimeOut;
        private string _RemoteIP;

        public string SiteUrl;
        private DateTime _LastInteractionTime;

        public SimpleSession(SessionStartupInfo info = null)
        {
            if (info != null) Secure = info.Secure;

            Id = Interlocked.Increment(ref _LastSessionId);

            // A hash carried in the startup info is reused; otherwise a new GUID in "N" format (32
            // hex digits, no hyphens) is used.
            Hash = info?.SessionHash ?? BuildSessionHash();

            // The timeouts must be set before Touch(true), since Touch computes both expiry times
            // from them.
            _LinkTimeOut = Application.LinkTimeOut;
            _SessionTimeOut = Application.SessionTimeOut;

            Touch(true);

            SetRequestInfo(info?.Request);
        }

        public abstract void ResetCallId();

        public abstract HttpResponse ExecRequest(HttpRequest request);

        public abstract void SendCommand(Command command);

        public override string ToString()
        {
            return GetType().Name + "#" + Hash;
        }

        public int Id { get; set;}
        public string Hash { get; set; }

        public bool Running => _Running;

        /// <summary>
        /// The client is notified before the session is marked stopped, and both expiry times are
        /// set to the current time.
        /// </summary>
        public virtual void Terminate()
        {
            NotifyClient();

            _Running = false;
            _LinkExpires = DateTime.Now;
            _SessionExpires = _LinkExpires;
        }
        
        public Action NotifyClientCallBack { get; set; }

        /// <summary>
        /// Returns true only when a callback actually ran. Nothing runs while HandlingCall is set,
        /// and NotifyClientCallBack takes priority over the poll callback. Exceptions from either
        /// callback are logged and give false.
        /// </summary>
        public bool NotifyClient()
        {
            try
            {
                if (HandlingCall) return false;

                if (NotifyClientCallBack != null)
                {
                    NotifyClientCallBack();
                    return true;
                }
                
                // The callback is copied to a local so that a concurrent Poll replacing the field
                // cannot change which callback is invoked and cleared.
                var pollCallback = _PollCallback;

                if (pollCallback == null)
                {
                    Trace.WriteLine($"no poll callback available to execute for session #{Id}, polltimeout set on session/application?");
                    return false;
                }

                pollCallback();

                // The field is cleared only if it still holds the callback just run, so a new
                // callback stored by Poll during the call is kept.
                Interlocked.CompareExchange(ref _PollCallback, null, pollCallback);

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"error sending poll response for session #{Id}: {ex.Message}");
            }

            return false;
        }

        public DateTime CreationTime => _CreationTime;
        public DateTime LinkExpires => _LinkExpires;
        public DateTime SessionExpires => _SessionExpires;

        /// <summary>
        /// Polling renews only the link expiry; the session expiry and last interaction time stay
        /// as they were.
        /// </summary>
        public virtual void Poll(Action pollCallback)
        {
            _PollCallback = pollCallback;
            Touch(false);
        }

        public int LinkTimeOut
        {
            get { return _LinkTimeOut; }
            set
            {
                _LinkTimeOut = value;

                Touch(false);
            }
        }

        public int SessionTimeOut
        {
            get { return _SessionTimeOut; }
            set
            {
                _SessionTimeOut = value;

                Touch(true);
            }
        }

        /// <summary>
        /// With updateSessionTimeout false only the link expiry moves. For example, with
        /// LinkTimeOut 30 and SessionTimeOut 600, Touch(false) at time t sets LinkExpires to t+30 s
        /// and leaves SessionExpires unchanged; Touch(true) also sets it to t+600 s.
        /// </summary>
        public void Touch(bool updateSessionTimeout)
        {
            var time = DateTime.Now;

            if (updateSessionTimeout)
                _LastInteractionTime = time;

            // A link timeout of 0 means the link never expires.
            _LinkExpires = (_LinkTimeOut == 0) ? DateTime.MaxValue : time.AddSeconds(_LinkTimeOut);

            // A session timeout of 0 ties the session expiry to the link expiry, so it moves on
            // every Touch.
            if (_SessionTimeOut == 0)
                _SessionExpires = _LinkExpires;
            else
                if (updateSessionTimeout)
                _SessionExpires = time.AddSeconds(_SessionTimeOut);
        }

        public virtual void Dispose()
        {
        }

        public virtual bool HasWorkerThread => false;

        public string RemoteIP => _RemoteIP;
        
        /// <summary>
        /// A null request leaves all request details unchanged.
        /// </summary>
        public void SetRequestInfo(HttpRequest request)
        {
            if (request == null) return;

            // SiteUrl is taken only from the first request that supplies one; later requests do
            // not overwrite it.
            if (SiteUrl == null)
                SiteUrl = request.HostRootUrl;

            RequestInfo = request.FullInfo;

            var ip = request.RemoteIP;

            // Anything from the first ':' is cut off, so "host:port" is stored as "host".
            var pindex = ip.IndexOf(":");

            if (pindex >= 0)
                ip = ip.Substring(0, pindex);

            _RemoteIP = ip;
        }

        public string RequestInfo
        {
            get; private set;
        }

        public DateTime LastInteractionTime => _LastInteractionTime;

        public virtual void OnPrepareHotReload()
        {
        }

        public virtual void OnHotReload()
        {
        }
    }

    /// <summary>
    /// Keeps at most one started helper process, because every start first stops and disposes the
    /// previous one.
    /// </summary>
    public static class VNCRunner
    {
        static public string VNCArguments;
        static Process _VNCProcess;

        static public void RunVNC()
        {
            // The previous process is stopped even when the executable is not found, so a missing
            // file leaves no helper running.
            KillVNCProcess();

            var fullPath = Tools.FindFullFile("winvncx.exe");

            if (fullPath == null)
                return;

            // Started directly without the shell and without a window, passing VNCArguments as its
            // command line.
            var process = new Process()
            {
                StartInfo =
                {
                    FileName = fullPath,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Arguments = VNCArguments
                }
            };
            
            process.Start();

            _VNCProcess = process;
        }

        /// <summary>
        /// Kills the process only if it is still running, then disposes it and clears the reference
        /// so the next call does nothing.
        /// </summary>
        static private void KillVNCProcess()
        {
            if (_VNCProcess == null)
                return;

            if (!_VNCProcess.HasExited)
                _VNCProcess.Kill();

            _VNCProcess.Dispose();

            _VNCProcess = null;
        }
    }
}
