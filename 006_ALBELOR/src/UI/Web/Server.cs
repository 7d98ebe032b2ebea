using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using ALBELOR.CSS;
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.Web
{
    /// <summary>
    /// Base class for web server implementations
    /// </summary>
    public class Server : ProtocolServer
    {
        #region private data

        private FileContent _FileContent;
        private const string ClientPageHTML = "client.htm";
        private static readonly InternationalString MaintenanceTitle = InternationalString.T("Update notification", "Updatehinweis");
        private static readonly InternationalString MaintenanceMessage = InternationalString.T("The system will be available soon after the current maintenance has been finished.",
            "Der System ist in Kürze wieder erreichbar, sobald die laufende Wartung beendet ist.");
        private const int ConnectionKeepTimeout = 30000;
        public const string PartialRequestCommandPrefix = "_";
        public static bool LogRequestTime = false;
        public static bool DebugOutput = false;
        private readonly ISessionFactory SessionFactory;

        #endregion

        #region construction and destruction

        public Server(ISessionFactory sessionFactory, ILogger logger = null)
        {
            SessionFactory = sessionFactory;
            Logger = logger;
        }

        #endregion

        #region public methods

        public void SetBasePath(string basepath)
        {
            if (!string.IsNullOrEmpty(basepath))
                _FileContent = new FileContent(basepath);
        }

        public ISimpleSession GetSession(int idsession)
        {
            // Lookup by numeric id scans every session under the list's lock. Lookup by hash uses
            // the dictionary key directly.
            lock (SessionList.SyncRoot)
                return (from e in SessionList where e.Value.Id == idsession select e.Value).FirstOrDefault();
        }

        public ISimpleSession GetSession(HttpRequest request)
        {
            return GetSession(request.Hash);
        }

        public ISimpleSession GetSession(string hash)
        {
            ISimpleSession session;
            return SessionList.TryGetValue(hash, out session) ? session : null;
        }

        protected virtual bool ValidateInitialRequest(HttpRequest request)
        {
            string path = request.FullRequestLine;
            if (path.StartsWith("/webdav/", StringComparison.Ordinal))
                return false;
            int pos = path.IndexOf("?");
            if (pos >= 0)
                path = path.Substring(0, pos);
            if (path.EndsWith(".php", StringComparison.Ordinal))
                return false;
            return true;
        }

        private HttpResponse CreateSession(HttpRequest request, out ISimpleSession resultSession, bool validate = true, List<HttpAction> actions = null)
        {
            resultSession = null;
            string reqLine = request.FullRequestLine;
            string userAgent = request.UserAgent;
            if (validate && !ValidateInitialRequest(request))
                return null;
            string command = request.CommandName;
            // During shutdown no session is created. Pings get an empty action list so clients
            // keep waiting, and everything else gets the maintenance page in the caller's
            // language.
            if (ShutdownInProgress)  // maintenance message
            {
                if (command == RequestNames.Ping)
                    return new HttpResponse("([])");
                Sys.Local.SetCurrentThreadCulture(request.GetCultureFromAcceptLanguage(), false);
                return new HttpResponse(MaintenanceTitle, MaintenanceMessage);
            }
            ISimpleSession session = null;
            bool register;
            if (validate)
            {
                if (command != RequestNames.ControlPanel)
                {
                    if (!(SessionFactory?.ValidateRequestBeforeCreatingSession(request) ?? true))
                        return null;
                }
                // When a hash is present, this path never returns a page. A session is built only
                // from a "runapp" action carrying startup info, and it is handed back through
                // resultSession. Callers must check resultSession and must not rely on the
                // response.
                if (!string.IsNullOrEmpty(request.Hash))  // only require session
                {
                    var actionsList = actions ?? request.ContentActions;
                    var runAppAction = actionsList?.FirstOrDefault(action => string.Equals(action["name"], "runapp", StringComparison.OrdinalIgnoreCase));
                    var startupInfo = SessionStartupInfo.FromRunApp(runAppAction, request);
                    if (startupInfo != null)
                        resultSession = SessionFactory?.ConstructSession(this, startupInfo);
                    return null;
                }
                // With validation on, a non-GET request that has no hash never creates a session.
                if (!request.IsGet)
                    return null;
            }
            register = true;
            // Only the control panel creates a session here. Every other command gets the root
            // page and returns before registration.
            if (command == RequestNames.ControlPanel)
                session = CreateControlPanelSession();
            else
                return new HttpResponse(Application.BaseInstance.GetRootPage(userAgent, request["language"], request["machineid"]));
            if (session == null)
                return null;
            if (register)
            {
                session.Secure = request.SecureWithProxy;
                session.SetRequestInfo(request);
                RegisterSession(session, request.Arguments);
            }
            return RedirectResponse(request, session);
        }

        public void RegisterSession(ISimpleSession session, IArguments args = null)
        {
            if (session == null)
                return;
            // Add throws on a duplicate hash, so each session hash may be registered only once.
            SessionList.Add(session.Hash, session);
            Trace.WriteLine($"register session #{session.Id} {session.Hash} {session.GetType().Name}");
        }

        public static HttpResponse RedirectResponse(HttpRequest request, ISimpleSession session,
                            string path = null, bool redirectViaPage = false)
        {
            string redirectUrl = GetSessionUrl(request, session, path);
            if (!redirectViaPage)
                return HttpResponse.Redirect(redirectUrl, false);
            return new HttpResponse(HTMLAdapter.GetRedirectPage(redirectUrl));
        }

        public static string GetSessionUrl(HttpRequest request, ISimpleSession session, string path = null)
        {
            // session.Secure is read before the null check below, so a null session throws here.
            // Callers must always pass a session.
            string redirectUrl = HttpRequest.GetProtocol(session.Secure) +
                        request.RealHost + request.RootPathWithHashSeparator;
            if (session != null)
                redirectUrl += session.Hash + "/";
            if (path != null)
                redirectUrl += path;
            return redirectUrl;
        }

        private ISimpleSession CreateControlPanelSession()
        {
            return new ControlPanel(this);
        }

        protected override IProtocolResponse DoRequest(ProtocolRequest baseRequest)
        {
            // The base handler always runs first. Its result is returned only for requests that
            // are not HTTP.
            IProtocolResponse res = base.DoRequest(baseRequest);
            var request = baseRequest as HttpRequest;
            if (request == null)
                return res;
            var watch = LogRequestTime ? Stopwatch.StartNew() : null;
            IProtocolResponse result = null;
            try
            {
                result = DoHttpRequest(request);
                // When the client sent "Connection: close", the socket is closed after this
                // response. Responses that are not HttpResponse are left as they are.
                if ((request?.Connection == "close"))
                {
                    HttpResponse hr = result as HttpResponse;
                    if (hr != null)
                        hr.CloseSocket = true;
                }
                return result;
            }
            finally
            {
                // The timing line is written in finally, so it is also logged when the request
                // throws. In that case result is still null and the close flag prints as false.
                watch?.Also(w =>
                    Trace.WriteLine($"#{request.Socket.GetHashCode()} {request.FullRequestLine} {w.ElapsedMilliseconds}ms {((result as HttpResponse)?.CloseSocket ?? false).AsString("close")}"));
            }
        }

        private IProtocolResponse DoHttpRequest(HttpRequest request)
        {
            string cmdName = request.CommandName;
            // Command names starting with "_" and uploads are handled once the header is in, so
            // the body can be streamed; every other request waits until the whole request has been
            // read.
            if (!((cmdName.StartsWith("_") || cmdName == RequestNames.Upload) ? request.HeaderReady : request.Ready))
                return null;
            switch (request.Method)
            {
                case "lock":
                case "unlock":
                case "propfind":
                    return null;
                case "options":
                    return HandleOptions(request);

                case "post":
                case "get":
                case "put":
                    var path = request.Path;
                    var rootPath = request.RootPath;
                    // With a hash separator the path after it is used for routing. Otherwise the
                    // root path is used. The length check skips short roots such as "/".
                    var root = request.HasHashSeparator ? path : rootPath;
                    if (DebugOutput)
                        Debug.WriteLine($"{request.Arguments["$"]}");
                    if (root.Length > 2)
                    {
                        if (root.StartsWith(RequestNames.Static, StringComparison.Ordinal))
                            return HandleStaticContent(request);
                        if (root.StartsWith(RequestNames.CSS, StringComparison.Ordinal))
                            return HandleCSSContent(request);
                    }
                    ISimpleSession session = null;
                    switch (cmdName)
                    {
                        case RequestNames.ALBELORClient:
                            return HandleALBELORClientFile(request);
                        case RequestNames.FavIcon:
                            return HandleResFile("favicon.ico", "app.ico"); // IE requests favicon regardless of link
                        case RequestNames.Robots:
                            return GetRobotsFileResponse(request);
                        case RequestNames.LogMessage:
                            return HandleLogMessage(request);
                        case RequestNames.SiteMap:
                            return GetSiteMap(request);
                        case RequestNames.Ping:
                            session = GetSession(request);
                            if (session != null)
                            {
                                session.Touch(false);
                                return new HttpResponse("([])");
                            }
                            Trace.WriteLine("got ping for unknown session from " + request.RemoteIP);
                            // A ping for an unknown session tells the client to update during
                            // shutdown and otherwise to reconnect with "ready".
                            return CommandResponse(ShutdownInProgress ? "terminateandupdate" : "ready");
                        case RequestNames.Poll:
                            session = GetSession(request);
                            // Polls are parked on the session and answered later through the
                            // socket, so no response is sent now. During shutdown the poll is
                            // refused even if the session exists.
                            if (session != null && !ShutdownInProgress)
                            {
                                session.Poll(() => NotifyClientToPullChangesFromServer(request));
                                return NoResponse.Instance;
                            }
                            Trace.WriteLine("got poll for unknown session " + request.Hash);
                            // An unknown poll tells the client to quit completely once the
                            // application has halted. Otherwise the client stops polling only.
                            return CommandResponse(Application.Halted ? "quitclient" : "quitpoll");
                        case RequestNames.WebSocket:
                            OpenWebSocket(request);
                            return null;
                        case RequestNames.DebugWebSocket:
                            Sys.Net.WebSocket.DebugOutput = !Sys.Net.WebSocket.DebugOutput;
                            return new HttpResponse("websocket.debugoutput=" + Sys.Net.WebSocket.DebugOutput);
                        case RequestNames.API:
                            Application.BaseInstance?.OnWebSocketRequest(request);
                            return null;
                        default:
                            if (cmdName.StartsWith("google", StringComparison.Ordinal))
                                return GetGooglePage(request);
                            session = GetSession(request);
                            // Exact command handlers are checked before root-path handlers. A
                            // handler that returns false lets the request fall through to normal
                            // session handling.
                            var handler = GetHandler(cmdName, root);
                            if (handler != null)
                            {
                                var cbArgs = new HttpHandlerArgs(session, request);
                                if (handler(cbArgs))
                                    return cbArgs.Response ?? new HttpResponse("ok");
                            }
                            IProtocolResponse result = null;
                            // With no session yet, CreateSession may return a page or redirect. If
                            // it also produces a session, the request is run on that session and
                            // its result replaces the page.
                            if (session == null)
                                result = CreateSession(request, out session);
                            if (session != null)
                            {
                                session.SetRequestInfo(request);
                                result = session.ExecRequest(request);
                            }
                            return result;
                    }

                default:
                    Trace.WriteLine($"{request.RemoteIP} unknown method [{request.Method}] on {request.FullRequestLine}");
                    return null;
            }
        }

        private Func<HttpHandlerArgs, bool> GetHandler(string commandName, string rootPath)
        {
            if (Handlers != null)
            {
                if (Handlers.TryGetValue(commandName, out Func<HttpHandlerArgs, bool> func))
                    return func;
                // Root handlers are matched by prefix in dictionary order, so overlapping prefixes
                // depend on insertion order.
                return RootHandlers.FirstOrDefault(r => rootPath.StartsWith(r.Key)).Value;
            }
            return null;
        }

        private void OpenWebSocket(HttpRequest request)
        {
            if (!request.IsWebSocketRequest)
                return;
            // Only the first text message may create the session or refresh its request info.
            // Later messages go straight to the session.
            bool initialMessage = true;
            var webSocket = new Sys.Net.WebSocket();
            var session = GetSession(request) as IServerSession;
            void RegisterSessionCallback()
            {
                session.NotifyClientCallBack = () =>
                {
                    webSocket.Send(session.PullMessageList);
                };
            }
            webSocket.OnTextMessage = text =>
            {
                var actions = HttpAction.ParseList(text);
                if (initialMessage)
                {
                    if (session == null)
                    {
                        // Sessions created over a websocket come from the "runapp" action in the
                        // first message, because the upgrade request itself has no body.
                        CreateSession(request, out var resultSession, true, actions);
                        session = resultSession as IServerSession;
                        if (session == null)
                        {
                            // If no session can be made from the first message, the client is told
                            // to reload. The socket stays open.
                            webSocket.Send(@"( [ { ""name"":""reload"" } ] )");
                            return;
                        }
                        RegisterSessionCallback();
                    }
                    else
                        session.SetRequestInfo(request);
                    initialMessage = false;
                }
                string resText = session.HandleRequestActions(request, actions);
                webSocket.Send(resText);
                // After answering, pending changes are pushed at once when the session asks for a
                // refresh.
                if (session.NeedsRefresh)
                    session.NotifyClientCallBack();
            };
            webSocket.Start(request);
            // An existing session is hooked to the socket and pushed its pending messages right
            // after the socket starts, before any client message.
            if (session != null)
            {
                RegisterSessionCallback();
                session.NotifyClientCallBack();
            }
        }

        #endregion

        #region public constants

        public abstract class RequestNames
        {
            public const string Image = "img";
            public const string Symbol = "sym";
            public const string Call = "call";
            public const string Ping = "ping";
            public const string Poll = "poll";
            public const string Content = "content";
            public const string Data = "data";
            public const string Upload = "upload";
            public const string Download = "download";
            public const string FavIcon = "favicon";
            public const string ALBELORClient = "aclclient";
            public const string Robots = "robots";
            public const string SiteMap = "sitemap";
            // ReSharper disable InconsistentNaming
            public const string Static = "/static/";
            public const string Fonts = "/fonts/";
            public const string CSS = "/css/";
            public const string SessionCSS = "sessioncss";
            public const string LogMessage = "logmessage";
            public const string ControlPanel = "control";
            public const string Reconnect = "reconnect";
            public const string Exec = "exec";
            public const string Init = "init";
            public const string WebSocket = "websocket";
            public const string DebugWebSocket = "debugwebsocket";
            public const string API = "api";
            // ReSharper restore InconsistentNaming
            public const string Empty = "";
        }

        public static string DefaultSessionCookieName = $"aclsession_{Guid.NewGuid():N}";
        public string SessionCookieName = DefaultSessionCookieName;

        public static bool EnableWebSocket = true;

        #endregion

        #region private methods

        private static IProtocolResponse HandleOptions(HttpRequest request)
        {
            return new HttpResponse(string.Empty);
        }

        private IProtocolResponse HandleALBELORClientFile(HttpRequest request)
        {
            bool singleapp = request.HeaderAction["singleapp"] != null;
            bool app = singleapp || (request.HeaderAction["app"] != null);
            string embed = request.HeaderAction["embed"];
            string language = request.HeaderAction["language"] ?? request.AcceptLanguage;
            string machineId = request.HeaderAction["machineid"];
            ISimpleSession session = null;
            var newHash = string.Empty;
            string referer = request.Referer;
            var etag = request.IfNoneMatch;
            // App clients pass the session hash as a request argument. Browser clients and
            // single-app clients carry it in a cookie.
            string cookie = app && !singleapp ? request[SessionCookieName] : request.GetCookie(SessionCookieName);
            if (!string.IsNullOrEmpty(cookie))
            {
                session = GetSession(cookie);
                // A session that is known but no longer running is treated as absent, so a new
                // hash is issued and the old one is not reused.
                if (session != null && !session.Running)
                    session = null;
                if (session != null)
                    newHash = cookie;
            }
            if (newHash == string.Empty)
                newHash = SimpleSession.BuildSessionHash();
            Trace.WriteLine($"aclclient#{session?.Id} ip:{request.RemoteIP}/{request.LocalIP} ua:{request.UserAgent} [{language}] cookie:{cookie} etag:{etag} session:{newHash} app:{app} referer:{referer}");
            session?.ResetCallId();
            session?.Touch(true);
            // A 304 is sent only when the cookie already named a running session and the browser's
            // ETag matches that same hash. A fresh hash always produces a full script response.
            if (newHash == cookie && etag==newHash)
                return HttpResponse.NotModified;
            var response = new HttpResponse(HTMLAdapter.GetALBELORScript(
                request.HostRootUrl + HttpRequest.HashSeparator + newHash + '/', embed, app, language,
                machineId, Application.CommandTimeout, EnableWebSocket), request.AcceptCompression);
            // The cookie is set only when the hash changed and the client is a browser or
            // single-app client. Plain app clients get the hash only through the script URL and
            // the ETag.
            if (newHash != cookie)
            {
                if (!app || singleapp)
                    response.SetCookie(SessionCookieName, newHash, request.Path);
            }

            // The ETag is the session hash. A later request that sends it back in If-None-Match
            // with the matching cookie can be answered with 304.
            response.ETag = newHash;

            response.ContentType = "text/javascript; charset=utf-8";
            return response;
        }

        #endregion

        #region public constants

        internal bool ShutdownInProgress;
        
        #endregion

        #region string resources

        private const string HOSTURLPLACEHOLDER = "%HOSTURL%";

        public static string RobotsTxtTemplate = "Sitemap: http://%HOSTURL%/sitemap.xml\nUser-agent: *\nDisallow: /\nAllow: /static/\n";

        #endregion

        #region content

        public Func<HttpRequest, HttpResponse> HandleStaticContentFunc;

        public string WebDAVBaseDir;
        public static bool EnablePingInWebClient = false;

        private static Cache<string, string> CSSContentCache = new Cache<string, string>();
        private static Cache<string, Rule[]> CSSRulesCache = new Cache<string, Rule[]>(); 

        public static void ClearCaches()
        {
            CSSContentCache = new Cache<string, string>();
            CSSRulesCache = new Cache<string, Rule[]>();
        }

        private static IProtocolResponse HandleCSSContent(HttpRequest request)
        {
            string fileName = request.FileName;
            string cssFileName = request.Path.Substring(RequestNames.CSS.Length);
            // Computed styles are tried only for a ".css" file requested directly under /css/ with
            // no subfolder. Otherwise, or when there is no "v" argument, the file is served from
            // disk.
            if (Path.GetExtension(fileName) == ".css" && cssFileName == fileName)
            {
                var computedStyles = GetComputedStyles(request);
                if (computedStyles != null)
                    return computedStyles;
            }
            string path = Application.GetCSSFilePath(request.RealHostName, cssFileName);
            if (path == null)
                return null;
            Trace.WriteLine($"deliver {path} for {request.FullRequestLine} to {request.RemoteIP}");
            var f = new SimpleFileStream(path);
            HttpResponse response = new HttpResponse();
            response.AddMimeContent(request, f);
            // CSS URLs are versioned through "v", so responses are marked as never expiring.
            response.Expires = HttpResponse.ExpiresUnlimited;
            return response;
        }

        private static HttpResponse GetComputedStyles(HttpRequest request)
        {
            var args = request.Arguments;
            if (args == null)
                return null;
            string versionNo = args["v"] ?? string.Empty;
            if (string.IsNullOrEmpty(versionNo))
                return null;
            string remValue = args["rem"] ?? string.Empty;
            string fileName = Path.GetFileName(request.FileName);
            // The cache key holds file, version and rem, so each rem scaling is generated once.
            // For example "app.css v=3 rem=16" and "app.css v=3 rem=" are separate entries.
            string cacheKey = $"{fileName} v={versionNo} rem={remValue}";
            var cssCode = CSSContentCache[cacheKey];
            if (cssCode == null)
            {
                var startTime = DateTime.UtcNow;
                // A rem that is missing or cannot be parsed becomes 0, which means no declaration
                // modifier.
                if (!Single.TryParse(remValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float rem))
                    rem = 0;
                var modifier = rem != 0 ? (Func<string, string>)new AngleSharp.Css.Mod.CSSModifier(rem).ModifyDeclaration : null;
                Trace.WriteLine("generate css cache entry " + cacheKey);

                cssCode = Application.UsePredefinedStyles ? 
                    GetCSSFromFileWithModifier(fileName, modifier) :
                    GetCSSRulesForPathWithModifier(fileName, modifier);
                CSSContentCache[cacheKey] = cssCode;

                var diff = DateTime.UtcNow - startTime;
                Trace.WriteLine($"generated cache entry {cacheKey} in {diff.TotalMilliseconds}ms");
            }
            return new HttpResponse(cssCode, request.AcceptCompression)
            {
                ContentType = "text/css; charset=utf-8",
                Expires = HttpResponse.ExpiresUnlimited
            };
        }

        private static string GetCSSFromFileWithModifier(string path, Func<string, string> modifier)
        {
            var cssCode = File.ReadAllText(path);
            return cssCode;
        }

        private static string GetCSSRulesForPathWithModifier(string path, Func<string, string> modifier)
        {
            var rules = CSSRulesCache[path];
            if (rules == null)
            {
                rules = Application.BaseInstance.GetCSSRules(path);
                // A null rule set is an error and is never cached, so the next request retries.
                CSSRulesCache[path] = rules ?? throw new Exception("application getcssrules returned null for " + path);
            }
            return Generator.GetCSS(rules, modifier);
        }

        private static string WriteCSSToTempFile(string cssCode)
        {
            string path = Path.ChangeExtension(Path.GetTempFileName(), ".css");
            File.WriteAllText(path, cssCode);
            return path;
        }

        private static void NotifyClientToPullChangesFromServer(HttpRequest request)
        {
            try
            {
                ProtocolSocket socket = request.Socket;
                if (socket != null)
                    socket.SendResponse(CommandResponse("pull"));
                else
                    Trace.WriteLine("no socket to send pull command to client");
            }
            catch (Exception e)
            {
                Trace.WriteLine("error sending poll response: " + e.Message);
            }
        }

        private static readonly byte[] NoBytes = Array.Empty<byte>();

        private static HttpResponse HandleLogMessage(HttpRequest request)
        {
            string msg = request["msg"];
            string rootUrl = request["rooturl"];
            Trace.WriteLine($"clientlog {request.RemoteIP} {rootUrl}: {msg}");
            return new HttpResponse(NoBytes, HttpCompressionModes.None, false);
        }

        private HttpResponse GetSiteMap(HttpRequest request)
        {
            return HandleStaticContentFunc?.Invoke(request);
        }

        protected virtual HttpResponse GetRobotsFileResponse(HttpRequest request)
        {
            return new HttpResponse(RobotsTxtTemplate.Replace(HOSTURLPLACEHOLDER, request.Host))
            {
                ContentType = "text/plain"
            };
        }

        private HttpResponse GetGooglePage(HttpRequest request)
        {
            string baseDir = Path.GetFullPath(Application.ExeDirectory);
            // The full path is resolved before the containment check, so ".." segments cannot
            // leave the executable directory.
            string path = Path.GetFullPath(Path.Combine(baseDir, request.FileName));
            if (!IsInsideFolder(baseDir, path))
                return null;
            if (!File.Exists(path))
            {
                Trace.WriteLine("missing file " + path);
                return null;
            }
            HttpResponse response = new HttpResponse(File.ReadAllText(path));
            return response;
        }

        private static bool IsInsideFolder(string fullBaseDir, string fullPath)
        {
            // A trailing separator is added so a sibling folder that shares the prefix, such as
            // "app2" next to "app", does not count as inside.
            string prefix = fullBaseDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.Ordinal);
        }

        private HttpResponse HandleStaticContent(HttpRequest request)
        {
            try
            {
                return HandleStaticContentFunc?.Invoke(request);
            }
            catch (Exception e)
            {
                // Errors from the static content handler are logged and answered with null instead
                // of being thrown to the socket.
                Trace.WriteLine($"error handling static content for url {request.FullInfo}: {e}");
            }
            return null;
        }

        public static HttpResponse CommandResponse(string cmdName)
        {
            // Builds a one-action client command list, for example cmdName "pull" gives ( [ {
            // "name":"pull" } ] ).
            return new HttpResponse("( [ { \"name\":\"" + cmdName + "\" } ] )");
        }

#if WEBDAV // never called; its DAVFileInfo exists nowhere (README)
        private HttpResponse HandlePut(HttpRequest request)
        {
            string ifHeader = request.GetHeaderVal("If:");
            if (ifHeader == null)
                return null;
            const string locktokenHead = "opaquelocktoken:";
            string locktokenStart = $"(<{locktokenHead}";
            const string locktokenEnd = ">)";
            int start = ifHeader.IndexOf(locktokenStart);
            if (start < 0)
                return null;
            // The token sits between "(<opaquelocktoken:" and ">)". For If:
            // (<opaquelocktoken:abc>) the result is "abc".
            start += locktokenStart.Length;
            int end = ifHeader.IndexOf(locktokenEnd, start);
            if (end < 0)
                return null;
            string lockToken = ifHeader.Substring(start, end - start);
            DAVFileInfo info = DAVFileInfo.FindByLock(lockToken);
            if (info == null)
                return null;
            return new HttpResponse { UserHeader = "HTTP/1.1 204 No Content" };
        }

#endif
        private HttpResponse HandleGet(HttpRequest request)
        {
            if (!request.FullRequestLine.StartsWith("/temp/"))
                return null;
            string path = GetRealFilePath(request);
            if (string.IsNullOrEmpty(path))
                return null;
            if (!File.Exists(path))
                return null;
            FileInfo info = new FileInfo(path);
            // Only files of 64 KiB or less are served from /temp/.
            if (info.Length > 65536)
                return null;
            byte[] bytes = File.ReadAllBytes(path);
            HttpResponse response = new HttpResponse() { ContentBytes = bytes, ContentType = MimeTypeMapper.GetMimeType(path) };
            return response;
        }
#if WEBDAV // never called; its DAVFileInfo exists nowhere (README)

        private IProtocolResponse HandlePropfind(HttpRequest request)
        {
            var props = ReadPropList(request.ContentText);
            Trace.WriteLine("--------- propfind request.content");
            Trace.WriteLine(request.ContentText);
            Trace.WriteLine("--------- request.end");
            var info = GetDAVFileInfo(request);
            if (info == null)
                return null;
            var res = new HttpResponse(info.GetProps(props)) { UserHeader = "HTTP/1.1 207 Multi-Status" };
            res.AddHeader("Content-Type: text/xml; charset=\"utf-8\"");
            return res;
        }

        private DAVFileInfo GetDAVFileInfo(HttpRequest request)
        {
            string path = GetRealFilePath(request);
            if (string.IsNullOrEmpty(path))
                return null;
            DAVFileInfo info = DAVFileInfo.FindByPath(path);
            if (info == null)
                info = new DAVFileInfo(request.FullRequestLine, path);
            return info;
        }
#endif

        private List<string> ReadPropList(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            List<string> propList = new List<string>();
            using (StringReader sr = new StringReader(text))
            {
                XmlReaderSettings xrs = new XmlReaderSettings() { IgnoreWhitespace = true, IgnoreComments = true };
                using (var xmlReader = System.Xml.XmlReader.Create(sr, xrs))
                {
                    while (!xmlReader.EOF)
                    {
                        xmlReader.Read();
                        // Each non-empty <prop> element contributes only the name of its first
                        // child. Further children of the same prop are not collected.
                        if (xmlReader.LocalName == "prop" && !xmlReader.IsEmptyElement)
                        {
                            xmlReader.Read();
                            string p = xmlReader.LocalName;
                            propList.Add(p);
                            xmlReader.Read();
                        }
                    }
                }
            }
            // An empty body or no props gives null rather than an empty list.
            return propList.Count == 0 ? null : propList;
        }

        private string GetRealFilePath(HttpRequest request)
        {
            if (string.IsNullOrEmpty(WebDAVBaseDir))
                return null;
            // The request path is converted to backslashes, and any ".." is refused before it is
            // joined to the WebDAV base folder.
            string req = request.FullRequestLine.Replace("/", "\\");
            if (req.Contains(".."))
                return null;
            if (req.StartsWith("\\"))
                req = req.Substring(1);
            return Path.Combine(WebDAVBaseDir, req);
        }
#if WEBDAV // never called; its DAVFileInfo exists nowhere (README)

        private IProtocolResponse HandleLock(HttpRequest request)
        {
            string content = request.ContentText;
            if (string.IsNullOrEmpty(content))
                return null;
            using (StringReader sr = new StringReader(content))
            {
                using (var xmlReader = System.Xml.XmlReader.Create(sr))
                {
                    while (!xmlReader.EOF)
                    {
                        xmlReader.Read();
                        string cmd = xmlReader.Name;
                        switch (cmd)
                        {
                            case "write":
                            case "exclusive":
                                break;
                            case "owner":
                                if (!xmlReader.IsEmptyElement)
                                    xmlReader.ReadString();
                                break;
                        }
                    }
                }
            }
            var info = GetDAVFileInfo(request);
            if (info == null)
                return null;
            var res = new HttpResponse(info.GetLock());
            res.UserHeader = "HTTP/1.1 200 OK\r\n";
            res.AddHeader("Content-Type: text/xml; charset=\"utf-8\"");
            return res;
        }
#endif

        private IProtocolResponse HandleDAVOptions(HttpRequest request)
        {
            var response = new HttpResponse();
            response.AddHeader("MS-Author-Via: DAV");
            response.AddHeader("Accept-Ranges: none");
            response.AddHeader("DAV: 1,2");
            response.AddHeader("Allow: OPTIONS,GET,HEAD,POST,DELETE,TRACE,PROPFIND,PROPPATCH,COPY,MOVE,PUT,LOCK,UNLOCK");
            response.AddHeader("Cache-Control: private");
            return response;
        }
        private static Cache<string, HttpResponse> _ResFileCache =
            new Cache<string, HttpResponse>();

        private static readonly HashSet<string> MissingResources = new HashSet<string>();

        private static HttpResponse HandleResFile(string path, params string[] alternativePaths)
        {
            HttpResponse response;
            // Both hits and misses are cached per path, including the "no ressource" fallback. A
            // file added later is not picked up until the process restarts.
            if (!_ResFileCache.TryGetValue(path, out response))
            {
                string defaultFilePath = Path.Combine(Application.CSSPath ?? Application.ExeDirectory,
                    Path.GetFileName(path));
                byte[] bytes = File.Exists(defaultFilePath) ? File.ReadAllBytes(defaultFilePath) : null;
                response = GetFileResponse(path, bytes) ??
                           new HttpResponse($"no ressource {path} [{defaultFilePath}]");
                _ResFileCache.Add(path, response);
            }
            return response;
        }

        private static byte[] GetResFileBytes(string path)
        {
            Stream s;
            string fileName = Application.GetExistingCSSFilePath(Path.GetFileName(path));
            if (fileName != null)
                s = File.OpenRead(fileName);
            else
                s = null;
            byte[] bytes = null;
            if (s != null)
            {
                int resSize = (int)s.Length;
                bytes = new byte[resSize];
                s.Read(bytes, 0, resSize);
                s.Dispose();
            }
            return bytes;
        }

        private static HttpResponse GetFileResponse(string pathname, byte[] filebytes)
        {
            if (filebytes == null)
                return null;
            HttpResponse response = new HttpResponse();
            if (filebytes != null)
            {
                response.ContentBytes = filebytes;
                response.ContentType = MimeTypeMapper.GetMimeType(pathname);
            }
            return response;
        }

        private HttpResponse HandleFile(string pathname)
        {
            if (_FileContent == null)
                return null;
            if (pathname == null || pathname == string.Empty)
                return null;
            byte[] bytes = _FileContent[pathname];
            return GetFileResponse(pathname, bytes);
        }

        private static string CompactHTML(string html)
        {
            if (html == null)
                return null;
            bool inComment = false;
            StringBuilder sb = new StringBuilder(html.Length);
            foreach (string l in html.Split('\n'))
            {
                string s = l.Trim();
                // A line is dropped from the one that starts with "<!--" through the one that ends
                // with "-->". Comments that begin in the middle of a line are kept.
                if (s.StartsWith("<!--"))
                    inComment = true;
                if (inComment)
                {
                    if (s.EndsWith("-->"))
                        inComment = false;
                    s = string.Empty;
                }
                if (!string.IsNullOrEmpty(s))
                {
                    sb.Append(s);
                    sb.Append("\r\n");
                }
            }
            return sb.ToString();
        }
        #endregion

        #region CLEANUP running sessions


        public void Terminate(bool withUpdate = false)
        {
            // The flag is set under a lock, so only the first caller runs the shutdown. Later
            // calls return at once.
            lock (this)
            {
                if (ShutdownInProgress)
                    return;
                ShutdownInProgress = true;
            }
            foreach (var session in SessionList.Values)
            {
                if (withUpdate && session is IServerSession e)
                    e.TerminateAndUpdate();
                else
                    session.Terminate();
            }
            // Waits with no limit, checking every 5 seconds, until no IServerSession is left in
            // the session list, and only then stops the application.
            while (true)
            {
                int pending = SessionsPending();
                Trace.WriteLine($"Update: {pending} pending sessions");

                if (pending == 0)
                    break;
                Thread.Sleep(5000);
            }
            Application.BaseInstance.StopAppOrService();
        }

        public void TerminateAndUpdate()
        {
            Terminate(true);
        }

        #endregion

        #region private methods


        private int SessionsPending()
        {
            return SessionList.Values.Count(s => s is IServerSession);
        }

        #endregion

        #region handlers

        private KeyValuePair<string, Func<HttpHandlerArgs, bool>>[] _RootHandlers;

        public KeyValuePair<string, Func<HttpHandlerArgs, bool>>[] RootHandlers =>
            _RootHandlers ?? (_RootHandlers = Handlers.Where(kvp => kvp.Key.StartsWith("/")).ToArray());

        public Dictionary<string, Func<HttpHandlerArgs, bool>> Handlers;

        public void AddHandler(string command, Func<HttpHandlerArgs, bool> func)
        {
            (Handlers ?? (Handlers = new Dictionary<string, Func<HttpHandlerArgs, bool>>())).Add(command, func);
            _RootHandlers = null;
        }

        public void RemoveHandler(string command)
        {
            Handlers?.Remove(command);
            _RootHandlers = null;
        }

        #endregion
    }
}
