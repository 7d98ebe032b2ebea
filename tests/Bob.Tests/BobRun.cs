using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using LibGit2Sharp;

namespace Bob.Tests
{
    /// <summary>
    /// Runs Bob's Main in this process, as the command line would, and returns what it reported.
    /// </summary>
    static class BobRun
    {
        /// <summary>
        /// Bob fixes its executable directory for the life of the process, so every test runs
        /// with this one, which holds the NuGet.Config of a local feed.
        /// </summary>
        public static readonly string BinDir = Path.Combine(NewDirectory(), "bin");

        static BobRun()
        {
            CreateFeed(BinDir, Path.Combine(BinDir, "..", "feed"), ("Lib1", "1.0.0"), ("Lib1", "1.1.0"), ("Tool2", "0.3.0"));
        }

        public static string Run(params string[] args)
        {
            args = args.Append("ExeDirectory=" + BinDir).ToArray();
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return output.ToString();
        }

        public static string NewDirectory()
        {
            var dir = Path.Combine(Path.GetTempPath(), "bobtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A git repository with one commit of the given files and an annotated tag on it.
        /// </summary>
        public static void CreateRepository(string dir, string tag, params (string Path, string Text)[] files)
        {
            Repository.Init(dir);
            using var repo = new Repository(dir);
            foreach (var (path, text) in files)
            {
                var full = Path.Combine(dir, path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllText(full, text);
            }
            Commands.Stage(repo, "*");
            var author = new Signature("tester", "tester@example.com", DateTimeOffset.Now);
            repo.Commit("init", author, author);
            repo.ApplyTag(tag, author, "release " + tag);
        }

        /// <summary>
        /// A local folder feed with packages made of a bare nuspec, and a NuGet.Config in binDir
        /// that names it with credentials, as Bob expects.
        /// </summary>
        static void CreateFeed(string binDir, string feedDir, params (string Id, string Version)[] packages)
        {
            Directory.CreateDirectory(feedDir);
            foreach (var (id, version) in packages)
            {
                using var zip = ZipFile.Open(Path.Combine(feedDir, $"{id}.{version}.nupkg"), ZipArchiveMode.Create);
                using var writer = new StreamWriter(zip.CreateEntry(id + ".nuspec").Open());
                writer.Write($"<?xml version=\"1.0\"?><package><metadata><id>{id}</id><version>{version}</version><authors>t</authors><description>d</description></metadata></package>");
            }
            Directory.CreateDirectory(binDir);
            File.WriteAllText(Path.Combine(binDir, "NuGet.Config"), $"""
                <?xml version="1.0" encoding="utf-8"?>
                <configuration>
                  <packageSources><clear /><add key="localfeed" value="{feedDir}" /></packageSources>
                  <packageSourceCredentials><localfeed>
                    <add key="Username" value="bob" /><add key="ClearTextPassword" value="x" />
                  </localfeed></packageSourceCredentials>
                </configuration>
                """);
        }
    }
}
