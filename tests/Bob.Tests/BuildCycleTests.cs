using System.Net.Http;
using System.Text;
using LibGit2Sharp;
using NuGet.Protocol;
using NUnit.Framework;

namespace Bob.Tests
{
    /// <summary>
    /// Bob as a build server: webhook listener and build cycle over a library that is packed into
    /// the feed and an app that references it with AutoUpdate.
    /// </summary>
    public class BuildCycleTests
    {
        string LibWork, LibId, AppId;
        readonly HttpClient Client = new HttpClient();
        string HookUrl => $"http://127.0.0.1:{BobRun.HookPort}/";

        [OneTimeSetUp]
        public void StartBob()
        {
            (LibWork, LibId) = BobRun.CreateGitLabRepository("a-lib", "1.0.0",
                (".gitignore", "bin/\nobj/\n"),
                ("CycleLib/CycleLib.csproj", LocalBuildTests.Library),
                ("CycleLib/Lib.cs", "namespace CycleLib; public static class Lib { public static string Name => \"one\"; }"));
            (_, AppId) = BobRun.CreateGitLabRepository("b-app", "1.0.0",
                (".gitignore", "bin/\nobj/\n"),
                ("NuGet.Config", $"<configuration><packageSources><clear /><add key=\"feed\" value=\"{BobRun.FeedDir}\" /></packageSources></configuration>"),
                ("App/App.csproj", """
                    <Project Sdk="Microsoft.NET.Sdk">
                      <PropertyGroup><OutputType>Exe</OutputType><TargetFramework>net10.0</TargetFramework><IsPublishable>true</IsPublishable></PropertyGroup>
                      <ItemGroup><PackageReference Include="CycleLib" Version="1.0.0" AutoUpdate="true" /></ItemGroup>
                    </Project>
                    """),
                ("App/Program.cs", "System.Console.WriteLine(CycleLib.Lib.Name);"));

            // The listener is bound to the port the hook URL uses; both repositories are built in
            // each cycle.
            BobRun.Run($"hook=127.0.0.1:{BobRun.HookPort}", "WaitTime=2", $"repositories={LibId},{AppId}");

            // The first cycle packs the library into the feed and publishes the app against it.
            BobRun.WaitFor(() => File.Exists(Path.Combine(BobRun.FeedDir, "CycleLib.1.0.0.nupkg"))
                && File.Exists(Path.Combine(BobRun.ReleaseDir, AppId + "-b-app", "1.0.0", "bin", "App.dll")));
        }

        /// <summary>
        /// Blocks on the result and returns only the response body.
        /// </summary>
        string Send(HttpRequestMessage request) => Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;

        [Test]
        public void HookMarksTheRepositoryOfAPushEventOrAnIdAndAnswersOk()
        {
            Assert.AreEqual("ok", Send(new HttpRequestMessage(HttpMethod.Post, HookUrl)
            {
                Content = new StringContent($"{{\"event_name\":\"push\",\"project_id\":{AppId}}}", Encoding.UTF8, "application/json")
            }));
            // A GET with an id in the query marks that repository as "manual"; a POST without a
            // body is still answered "ok".
            Assert.AreEqual("ok", Send(new HttpRequestMessage(HttpMethod.Get, HookUrl + "x?id=" + LibId)));
            Assert.AreEqual("ok", Send(new HttpRequestMessage(HttpMethod.Post, HookUrl)));

            // The log names the project id, then "push" or "manual", then the group and repository
            // name.
            BobRun.WaitFor(() => BobRun.LogText.Contains($"githook #{AppId} push bob / b-app")
                && BobRun.LogText.Contains($"githook #{LibId} manual bob / a-lib"), 10);
        }

        [Test]
        public void CommitByBobBumpsTheLibraryAndRaisesTheAppReference()
        {
            // The hook registered for the library project must point at this listener.
            using (var client = new HttpClient())
                StringAssert.Contains(HookUrl, client.GetStringAsync($"{BobRun.GitLabUrl}/api/v4/projects/{LibId}/hooks").Result);

            BobRun.Commit(LibWork, new Signature("bobthebuilder", "bob@example.com", DateTimeOffset.Now),
                ("CycleLib/Lib.cs", "namespace CycleLib; public static class Lib { public static string Name => \"two\"; }"));
            BobRun.Push(LibWork);

            var appBare = Path.Combine(BobRun.RootDir, "gitlab", "b-app.git");
            var appReleaseDir = Path.Combine(BobRun.ReleaseDir, AppId + "-b-app");
            // Two App.dll builds are expected: the 1.0.0 release and the build against 1.0.1.
            BobRun.WaitFor(() => File.Exists(Path.Combine(BobRun.FeedDir, "CycleLib.1.0.1.nupkg"))
                && Directory.GetFiles(appReleaseDir, "App.dll", SearchOption.AllDirectories).Length == 2);
            // The app's untagged autoupdate commit is built as a canary, in a -pre dir.
            Assert.AreEqual(1, Directory.GetDirectories(appReleaseDir, "*-pre").Length);

            using (var lib = new Repository(Path.Combine(BobRun.RootDir, "gitlab", "a-lib.git")))
                Assert.IsNotNull(lib.Tags["1.0.1"]);
            using (var app = new Repository(appBare))
            {
                // Bob's own commit on the app raises its reference to the new 1.0.1 library.
                Assert.AreEqual("autoupdate", app.Head.Tip.MessageShort);
                StringAssert.Contains("Version=\"1.0.1\"", ((Blob)app.Head.Tip["App/App.csproj"].Target).GetContentText());
            }
        }

        [Test]
        public void WaitAfterAPushEndsWhenTheFeedHoldsANewerVersion()
        {
            // A feed of its own, away from the running cycle, holds Lib1 1.1.0; 1.0.0 is pushed to it.
            var feed = BobRun.NewDirectory();
            File.Copy(Path.Combine(BobRun.FeedDir, "Lib1.1.1.0.nupkg"), Path.Combine(feed, "Lib1.1.1.0.nupkg"));
            // The push of 1.0.0 goes to a feed that already holds 1.1.0.
            var push = Task.Run(() => PackageInfo.Push(NuGet.Protocol.Core.Types.Repository.Factory.GetCoreV3(feed), Path.Combine(BobRun.FeedDir, "Lib1.1.0.0.nupkg"), true));

            // The wait after the push must end within 30 s, since a newer version is already
            // there.
            Assert.IsTrue(push.Wait(TimeSpan.FromSeconds(30)));
        }
    }
}
