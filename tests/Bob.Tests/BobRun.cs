using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using LibGit2Sharp;

namespace Bob.Tests
{
    /// <summary>
    /// Runs Bob's Main in this process, as the command line would. Bob fixes its executable
    /// directory for the life of the process, so every test shares this set-up: bin/ with the
    /// NuGet.Config of a local feed, etc/Credentials.json, and the GitLab stand-in serving the bare
    /// repositories in gitlab/.
    /// </summary>
    static class BobRun
    {
        public static readonly string RootDir = NewDirectory();
        public static readonly string BinDir = Path.Combine(RootDir, "bin");
        public static readonly string FeedDir = Path.Combine(RootDir, "feed");
        public static readonly string ReleaseDir = Path.Combine(RootDir, "release");
        public static readonly string GitLabUrl;
        public static readonly int HookPort;

        static readonly StringBuilder Log = new StringBuilder();

        static BobRun()
        {
            CreateFeed(("Lib1", "1.0.0"), ("Lib1", "1.1.0"), ("Tool2", "0.3.0"));
            var gitlabDir = Path.Combine(RootDir, "gitlab");
            Directory.CreateDirectory(gitlabDir);
            var standIn = Path.Combine(FindUp("stubs"), "gitlab", "gitlab_standin.py");
            var gitlab = Process.Start(new ProcessStartInfo("python3", $"\"{standIn}\" --repos \"{gitlabDir}\" --port 0") { RedirectStandardOutput = true, UseShellExecute = false });
            AppDomain.CurrentDomain.ProcessExit += (_, _) => gitlab.Kill();
            var line = gitlab.StandardOutput.ReadLine();
            GitLabUrl = line.Substring(line.IndexOf("http"));
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            HookPort = ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            Directory.CreateDirectory(Path.Combine(RootDir, "etc"));
            File.WriteAllText(Path.Combine(RootDir, "etc", "Credentials.json"),
                $"{{\"GitLabUrl\":\"{GitLabUrl}\",\"GitLabToken\":\"token\",\"GitLabUser\":\"bob\",\"GitLabPassword\":\"pw\",\"AuthorName\":\"bobthebuilder\",\"WebHookURL\":\"http://127.0.0.1:{HookPort}/\"}}");
            Trace.Listeners.Add(new TextWriterTraceListener(new StringWriter(Log)));
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// What Bob reported during the call.
        /// </summary>
        public static string Run(params string[] args)
        {
            var start = LogText.Length;
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args.Append("ExeDirectory=" + BinDir).ToArray() });
            return LogText.Substring(start);
        }

        /// <summary>
        /// All that Bob reported so far, its background build cycle included.
        /// </summary>
        public static string LogText
        {
            get { lock (Log) return Log.ToString(); }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 180)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("gave up waiting; bob reported:\n" + LogText);
                Thread.Sleep(200);
            }
        }

        public static string NewDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "bobtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string FindUp(string name)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, name)))
                    return Path.Combine(dir.FullName, name);
            throw new DirectoryNotFoundException(name);
        }

        static readonly Signature Tester = new Signature("tester", "tester@example.com", DateTimeOffset.Now);

        /// <summary>
        /// A git repository with one commit of the given files and an annotated tag on it.
        /// </summary>
        public static void CreateRepository(string dir, string tag, params (string Path, string Text)[] files)
        {
            Repository.Init(dir);
            Commit(dir, Tester, files);
            using var repo = new Repository(dir);
            repo.ApplyTag(tag, Tester, "release " + tag);
        }

        /// <summary>
        /// A repository as the GitLab stand-in serves it: a bare one in gitlab/, pushed from a work
        /// repository with the given files and tag. Returns the work directory and the project id.
        /// </summary>
        public static (string WorkDir, string Id) CreateGitLabRepository(string name, string tag, params (string Path, string Text)[] files)
        {
            var bare = Path.Combine(RootDir, "gitlab", name + ".git");
            Repository.Init(bare, isBare: true);
            var work = NewDirectory();
            CreateRepository(work, tag, files);
            using (var repo = new Repository(work))
            {
                repo.Network.Remotes.Add("origin", bare);
                repo.Branches.Update(repo.Head, b => b.Remote = "origin", b => b.UpstreamBranch = repo.Head.CanonicalName);
            }
            Push(work, "refs/tags/" + tag);
            using var client = new HttpClient();
            var projects = Newtonsoft.Json.Linq.JArray.Parse(client.GetStringAsync(GitLabUrl + "/api/v4/projects?per_page=100").Result);
            return (work, (string)projects.First(p => (string)p["path"] == name)["id"]);
        }

        public static void Commit(string workDir, Signature author, params (string Path, string Text)[] files)
        {
            using var repo = new Repository(workDir);
            foreach (var (path, text) in files)
            {
                var full = Path.Combine(workDir, path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllText(full, text);
            }
            Commands.Stage(repo, "*");
            repo.Commit("change", author, author);
        }

        /// <summary>
        /// Pushes the branch, and the ref if one is given, to origin.
        /// </summary>
        public static void Push(string workDir, string refName = null)
        {
            using var repo = new Repository(workDir);
            var remote = repo.Network.Remotes["origin"];
            repo.Network.Push(remote, repo.Head.CanonicalName);
            if (refName != null)
                repo.Network.Push(remote, refName);
        }

        /// <summary>
        /// The local folder feed with packages made of a bare nuspec, and a NuGet.Config in bin/
        /// that names it with credentials, as Bob expects.
        /// </summary>
        static void CreateFeed(params (string Id, string Version)[] packages)
        {
            Directory.CreateDirectory(FeedDir);
            foreach (var (id, version) in packages)
            {
                using var zip = ZipFile.Open(Path.Combine(FeedDir, $"{id}.{version}.nupkg"), ZipArchiveMode.Create);
                using var writer = new StreamWriter(zip.CreateEntry(id + ".nuspec").Open());
                writer.Write($"<?xml version=\"1.0\"?><package><metadata><id>{id}</id><version>{version}</version><authors>t</authors><description>d</description></metadata></package>");
            }
            Directory.CreateDirectory(BinDir);
            File.WriteAllText(Path.Combine(BinDir, "NuGet.Config"), $"""
                <?xml version="1.0" encoding="utf-8"?>
                <configuration>
                  <packageSources><clear /><add key="localfeed" value="{FeedDir}" /></packageSources>
                  <packageSourceCredentials><localfeed>
                    <add key="Username" value="bob" /><add key="ClearTextPassword" value="x" />
                  </localfeed></packageSourceCredentials>
                </configuration>
                """);
        }
    }
}
