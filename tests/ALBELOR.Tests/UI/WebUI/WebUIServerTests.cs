using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using ALBELOR.CSS;
using ALBELOR.Net;
using ALBELOR.UI.Manager;
using ALBELOR.UI.React;
using ALBELOR.UI.Web;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using CSSDOM = ALBELOR.CSS.DOM;
using React = ALBELOR.UI.React.DOM;

namespace ALBELOR.Tests.UI.WebUI
{
    /// <summary>
    /// A web UI app served in-process on 127.0.0.1, driven over HTTP the way client.js drives it:
    /// "call" with HttpAction lines, "upload" with a multipart body, the theme style sheet from /css/.
    /// </summary>
    [TestFixture]
    public class WebUIServerTests
    {
        public class TestApp : Application<TestApp>
        {
            public TestApp(string[] args) : base(args) { }
            public override ISimpleSession CreateSession(SessionStartupInfo info) => new TestSession(info);
            public override Rule[] GetCSSRules(string path) =>
                CSSDOM.RuleSet(CSSDOM.Def(".title", CSSDOM.FontSize("2rem"), CSSDOM.Margin("0.5rem 1px")));
        }

        public class TestSession : Session<TestSession>
        {
            string Greeting = "Hello";
            string UploadInfo = "none";
            string DropInfo = "nothing dropped";
            string DoubleClickInfo = "not double-clicked";
            readonly FileUploadManager Uploads;
            bool FailedOnce;

            // a "failonce" action throws the first time it is handled
            protected override void ParseActionParameters(Command cmd, HttpAction action)
            {
                // FailedOnce is set before the throw, so the resent call with the same id goes
                // through.
                if (action["name"] == "failonce" && !FailedOnce)
                {
                    FailedOnce = true;
                    throw new InvalidOperationException("fails once");
                }
            }

            public TestSession(SessionStartupInfo info) : base(info)
            {
                // Records name, byte count and text of the uploaded file, shown at path "..3".
                Uploads = new FileUploadManager(f => UploadInfo = $"{f.FileName} {f.Data.Length} {Encoding.UTF8.GetString(f.Data)}");
            }

            // paths: ".." greeting, "..1" button, "..2" upload, "..3" upload info, "..4." source,
            // "..4.1" target, "..5" drop info, "..6" double-click target, "..7" download
            protected override VNode Render()
            {
                var source = React.Text("box");
                source.Drag = new DragInfo(DragMode.Source);
                source.Key = "box";
                var target = React.Text("bin");
                target.Drag = new DragInfo(DragMode.Target);
                target.Key = "bin";
                target.OnDrag = (context, action, node) =>
                {
                    // Only the drop changes the text; start and enter leave it as it is.
                    if (action == DragAction.Drop)
                        DropInfo = string.Join(",", context.SourcesOfType<string>()) + " on " + string.Join(",", context.TargetsOfType<string>());
                };
                var twice = React.Text(DoubleClickInfo);
                twice.OnDoubleClick = () => DoubleClickInfo = "double-clicked";
                return React.Col(children: new[] {
                    React.Text(Greeting),
                    React.Text("Greet", null, () => Greeting = "Hi"),
                    React.Upload(Uploads, null, "Upload"),
                    React.Text(UploadInfo),
                    React.Row(children: new[] { source, target }),
                    React.Text(DropInfo),
                    twice,
                    React.Text("Report").WithOnContent(() => new MimeContent(Encoding.UTF8.GetBytes("report text"), "report.txt")) });
            }
        }

        Server _Server;
        string _Root;
        int _CallId;

        [OneTimeSetUp]
        public void StartServer()
        {
            // An app instance that already exists is reused; otherwise one is created here with
            // the "throw" argument.
            var app = TestApp.Instance ?? new TestApp(new[] { "throw" });
            _Server = new Server(app);
            // Port 0 lets the system pick a free port, which FirstListenPort then reports, so
            // several fixtures can run at once.
            _Server.Listen("127.0.0.1:0");
            _Root = $"http://127.0.0.1:{_Server.FirstListenPort}/";
        }

        [OneTimeTearDown]
        public void StopServer()
        {
            _Server.Stop();
        }

        string Http(string url, string body = null, string contentType = "text/plain; charset=utf-8", byte[] bytes = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // Ten seconds, so a server that never answers fails the test instead of blocking it.
            request.Timeout = 10000;
            if (body != null || bytes != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                // Raw bytes win over the text body when both are given.
                var data = bytes ?? Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            // GetResponse throws a WebException for any error status; Status catches it to read
            // the code.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        HttpStatusCode Status(string url, string body = null)
        {
            try
            {
                Http(url, body);
                return HttpStatusCode.OK;
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                return response.StatusCode;
            }
        }

        // the messages of a "call" or a websocket message: "( [ {..}, .. ] )"
        static JArray Parse(string text)
        {
            text = text.Trim();
            StringAssert.StartsWith("(", text);
            // Drops the enclosing "(" and ")"; after Trim the last character must be the ")", or
            // one character of the array is lost.
            return JArray.Parse(text.Substring(1, text.Length - 2));
        }

        JArray Call(string sessionUrl, params string[] actions) =>
            Parse(Http(sessionUrl + "call." + ++_CallId + ".0", string.Join("\r\n", actions)));

        static JObject Message(JArray messages, string name) =>
            messages.OfType<JObject>().FirstOrDefault(m => (string)m["name"] == name);

        (string url, JArray messages) RunApp(string root = null)
        {
            // A fresh "~" plus 32 hex digits gives each test its own session; the trailing "/"
            // lets "call." and "upload" be appended directly.
            var url = (root ?? _Root) + "~" + Guid.NewGuid().ToString("N") + "/";
            // The root URL is encoded because its ":" and "/" would otherwise mix with the
            // "&"-separated action fields.
            var messages = Call(url, "name=runapp&rooturl=" + WebUtility.UrlEncode(url) + "&width=800&height=600&ratio=1");
            return (url, messages);
        }

        [Test]
        public void RunAppSendsTheRenderedAppAndClickUpdatesIt()
        {
            var (url, messages) = RunApp();
            Assert.AreEqual("appcontainer", (string)Message(messages, "sethtml")["typ"]);
            var html = (string)Message(messages, "updatedom")["ops"]["html"];
            // StartsWith, because the upload, drop and download nodes follow in the same HTML.
            StringAssert.StartsWith("<div class=\"ALBELOR_fc\"><div>Hello</div><div tabindex=\"0\">Greet</div>", html);

            // the click on the button: only the greeting's text goes back
            messages = Call(url, "name=click&id=..1&x=5&y=5&but=1&v=1");
            var update = Message(messages, "updatedom")["ops"];
            // An empty html means the answer carries only the change to the greeting at path "..",
            // not a new tree.
            Assert.AreEqual("", (string)update["html"]);
            Assert.AreEqual("[{\"o\":\"c\",\"p\":\"..\",\"h\":\"Hi\"}]", update["ops"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.AreEqual("version", (string)Message(messages, "setvar")["varname"]);
            // The click carried v=1 and the answer sets version 2; the double click below sends
            // that v=2.
            Assert.AreEqual("2", (string)Message(messages, "setvar")["value"]);

            // a double click runs OnDoubleClick of the node that has it
            messages = Call(url, "name=doubleclick&id=..6&x=5&y=5&but=1&v=2");
            Assert.AreEqual("double-clicked", (string)Message(messages, "updatedom")["ops"]["ops"][0]["h"]);

            // a call of a session that does not exist (a stale tab) finds nothing
            Assert.AreEqual(HttpStatusCode.NotFound, Status(_Root + "~" + Guid.NewGuid().ToString("N") + "/call.1.0", "name=click&id=..1&v=1"));
        }

        [Test]
        public void ActionsAndUpdatesPassOverAWebSocket()
        {
            var url = _Root + "~" + Guid.NewGuid().ToString("N") + "/";
            using (var socket = new ClientWebSocket())
            {
                // "http" becomes "ws"; the session is then started by the runapp sent over the
                // socket, with no HTTP call.
                Assert.IsTrue(socket.ConnectAsync(new Uri("ws" + url.Substring(4) + "websocket"), CancellationToken.None).Wait(10000));
                JObject Exchange(string action)
                {
                    socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(action)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    // Messages longer than 64 KiB arrive in several receives and are joined below.
                    var buffer = new byte[65536];
                    // Answers without an updatedom are skipped until one with it arrives.
                    while (true)
                    {
                        var text = string.Empty;
                        WebSocketReceiveResult received;
                        do
                        {
                            var receive = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            Assert.IsTrue(receive.Wait(10000), "no updatedom after " + action);
                            received = receive.Result;
                            text += Encoding.UTF8.GetString(buffer, 0, received.Count);
                        } while (!received.EndOfMessage);
                        var update = Message(Parse(text), "updatedom");
                        if (update != null)
                            return update;
                    }
                }
                StringAssert.Contains("<div>Hello</div>", (string)Exchange("name=runapp&rooturl=" + WebUtility.UrlEncode(url) + "&width=800&height=600&ratio=1")["ops"]["html"]);
                Assert.AreEqual("Hi", (string)Exchange("name=click&id=..1&x=5&y=5&but=1&v=1")["ops"]["ops"][0]["h"]);
            }
        }

        [Test]
        public void ContentOfAClickIsDownloaded()
        {
            var (url, _) = RunApp();
            // The client picks uid 77; the click stores the content under it, and data/?uid=77
            // fetches it.
            Call(url, "name=click&id=..7&uid=77&v=1");
            Assert.AreEqual("report text", Http(url + "data/?uid=77"));
        }

        [Test]
        public void ControlPanelListsASessionAndKillEndsIt()
        {
            var (url, _) = RunApp();
            // The session hash is the text between "~" and the trailing "/".
            var hash = url.Substring(url.IndexOf('~') + 1).TrimEnd('/');
            // Group 1 is the number in the kill link of the row whose next cell holds this
            // session's hash.
            var row = new Regex(@"kill=(\d+)[^<]*>x</a></td><td>" + hash);
            // /control opens a control panel session; its links are relative to that session
            string page;
            Uri panel;
            using (var response = WebRequest.Create(_Root + "control").GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // ResponseUri is the URL after redirects, that of the panel session, so exec is
                // resolved against it.
                panel = response.ResponseUri;
                page = reader.ReadToEnd();
            }
            var listed = row.Match(page);
            Assert.IsTrue(listed.Success);
            // The page returned after the kill must no longer list the session.
            Assert.IsFalse(row.IsMatch(Http(new Uri(panel, "exec?kill=" + listed.Groups[1].Value).ToString())));
        }

        [Test]
        public void LogPathGetsTheServerAndSessionLogs()
        {
            var dir = Path.Combine(Path.GetTempPath(), "webui-log-" + Guid.NewGuid().ToString("N"));
            // Arguments is global; it is restored in finally so later tests see the old value.
            var arguments = Application.Arguments;
            Application.Arguments = new ALBELOR.Sys.AppArguments(new[] { "throw", "logpath=" + dir });
            // A second server with a logger created after logpath is set, so its logs land in the
            // temporary directory.
            var server = new Server(TestApp.Instance, TestApp.Instance.CreateLogger(string.Empty));
            try
            {
                server.Listen("127.0.0.1:0");
                var (url, _) = RunApp($"http://127.0.0.1:{server.FirstListenPort}/");
                var hash = url.Substring(url.IndexOf('~') + 1).TrimEnd('/');
                var logs = Directory.GetFiles(dir, "*.txt", SearchOption.AllDirectories).Select(Path.GetFileName).ToList();
                // Exactly one file without the hash in its name, the server log, and one with
                // ".hash.", the session log.
                Assert.AreEqual(1, logs.Count(name => !name.Contains(hash)), "server log");
                Assert.AreEqual(1, logs.Count(name => name.Contains("." + hash + ".")), "session log");
            }
            finally
            {
                server.Stop();
                Application.Arguments = arguments;
                Directory.Delete(dir, true);
            }
        }

        [Test]
        public void UploadedFileReachesTheApp()
        {
            var (url, _) = RunApp();
            // A random boundary cannot occur in the file content.
            var boundary = "----b" + Guid.NewGuid().ToString("N");
            var body = $"--{boundary}\r\nContent-Disposition: form-data; name=\"F1\"; filename=\"notes.txt\"\r\nContent-Type: text/plain\r\n\r\n"
                + "line 1\r\nline 2" + $"\r\n--{boundary}--\r\n";
            // The upload answers with an empty body; its result reaches the client only on the
            // next pull.
            Assert.AreEqual("", Http(url + "upload?tid=3&id=..2", body, "multipart/form-data; boundary=" + boundary));

            var messages = Call(url, "name=pull");
            var op = Message(messages, "updatedom")["ops"]["ops"][0];
            Assert.AreEqual("..3", (string)op["p"]);
            Assert.AreEqual("notes.txt 14 line 1\nline 2", WebUtility.HtmlDecode((string)op["h"]).Replace("\r", ""));
        }

        [Test]
        public void DragAndDropReachesTheApp()
        {
            var (url, _) = RunApp();
            // Order matters: drag start on the source "..4.", enter on the target "..4.1", then
            // the drop, all in one call.
            var messages = Call(url, "name=draginfo&id0=..4.&op0=start", "name=draginfo&id0=..4.1&op0=enter", "name=dragdrop&id=..4.1");
            var op = Message(messages, "updatedom")["ops"]["ops"][0];
            Assert.AreEqual("..5", (string)op["p"]);
            // "box" and "bin" are the Keys of source and target, which the drop handler reads as
            // strings.
            Assert.AreEqual("box on bin", (string)op["h"]);
        }

        [Test]
        public void ThemeStyleSheetIsServedWithRemInPixels()
        {
            var (_, messages) = RunApp();
            var sheet = (string)Message(messages, "loadstylesheet")["url"];
            StringAssert.StartsWith(_Root + "~/css/default.css?v=", sheet);
            // rem=16 turns 2rem into 32px and 0.5rem into 8px; the 1px stays as written.
            StringAssert.EndsWith("&rem=16", sheet);
            var css = Http(sheet).Replace("\r\n", "\n");
            // The space after ".title" is part of the served text.
            Assert.AreEqual(".title \n{\n    font-size: 32px;\n    margin: 8px 1px;\n}\n", css);
            Assert.AreEqual(HttpStatusCode.NotFound, Status(_Root + "~/css/nosuch.css"));
        }

        [Test]
        public void ResponseBeforeTheWholeBodyLeavesTheConnectionUsable()
        {
            // "_" commands are answered as soon as their header is in
            _Server.AddHandler("_early", args => { args.Response = new HttpResponse("early " + args.Request.Method); return true; });
            try
            {
                using (var client = new TcpClient("127.0.0.1", _Server.FirstListenPort))
                {
                    var stream = client.GetStream();
                    // A missing answer fails after five seconds instead of hanging.
                    stream.ReadTimeout = 5000;
                    void Send(string text)
                    {
                        var bytes = Encoding.ASCII.GetBytes(text);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    string Receive(string end)
                    {
                        var buffer = new byte[4096];
                        var text = string.Empty;
                        // Reads until the expected ending or until the connection closes,
                        // whichever comes first.
                        while (!text.EndsWith(end))
                        {
                            var n = stream.Read(buffer, 0, buffer.Length);
                            if (n <= 0)
                                break;
                            text += Encoding.ASCII.GetString(buffer, 0, n);
                        }
                        return text;
                    }
                    // Content-Length says 10 but only 5 bytes are sent; the answer must come
                    // before the rest of the body.
                    Send("POST /_early HTTP/1.1\r\nHost: x\r\nContent-Type: text/plain\r\nContent-Length: 10\r\n\r\nhello");
                    // "post", lower case, is how the request method reaches the handler here.
                    StringAssert.EndsWith("early post", Receive("early post"));
                    // The last 5 bytes complete the body; they must be consumed so the GET that
                    // follows on the same connection is read as a new request.
                    Send("world");
                    Send("GET /_early HTTP/1.1\r\nHost: x\r\n\r\n");
                    StringAssert.EndsWith("early get", Receive("early get"));
                }
            }
            finally
            {
                _Server.RemoveHandler("_early");
            }
        }

        [Test]
        public void RetryOfAFailedCallIsHandledAgain()
        {
            var (url, _) = RunApp();
            var id = ++_CallId;
            // The first try throws inside the session; the error comes back in the body with a
            // success status, or Http would throw.
            StringAssert.Contains("internal error", Http(url + "call." + id + ".0", "name=failonce"));
            // the client resends the same call id
            Assert.IsNotNull(Parse(Http(url + "call." + id + ".0", "name=failonce")));
        }
    }
}
