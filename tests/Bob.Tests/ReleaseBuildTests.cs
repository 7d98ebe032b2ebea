using NUnit.Framework;

namespace Bob.Tests
{
    public class ReleaseBuildTests
    {
        [Test]
        public void BuildRepositoryIdBuildsTheTaggedCommitWithReleaseInfo()
        {
            var (work, id) = BobRun.CreateGitLabRepository("c-tool", "2.0.0",
                (".gitignore", "bin/\nobj/\n"),
                ("Tool/Tool.csproj", LocalBuildTests.Library),
                ("Tool/Tool.cs", "public static class Tool { }"));
            // The head moves on past the tag; a release build still builds the tagged commit.
            BobRun.Commit(work, new LibGit2Sharp.Signature("dev", "dev@example.com", DateTimeOffset.Now), ("Tool/More.cs", "class More { }"));
            BobRun.Push(work);

            // The head is one commit past the 2.0.0 tag, yet only the tagged commit is built.
            BobRun.Run("hook=x", "buildRepositoryId=" + id);

            var repoReleaseDir = Path.Combine(BobRun.ReleaseDir, id + "-c-tool");
            FileAssert.Exists(Path.Combine(repoReleaseDir, "2.0.0", "Tool.2.0.0.nupkg"));
            StringAssert.Contains("\"Path\": \"Tool.2.0.0.nupkg\"", File.ReadAllText(Path.Combine(repoReleaseDir, "2.0.0.json")));
            StringAssert.Contains("\"MD5Hash\"", File.ReadAllText(Path.Combine(repoReleaseDir, "2.0.0.json")));
            // releases.json holds an indented JSON array written with the platform's line endings.
            Assert.AreEqual("[\r\n  \"2.0.0\"\r\n]".Replace("\r\n", Environment.NewLine), File.ReadAllText(Path.Combine(repoReleaseDir, "releases.json")));
        }
    }
}
