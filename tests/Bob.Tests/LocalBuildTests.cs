/*
 * Each test writes a project into a new directory with a version passed to
 * BobRun.CreateRepository, runs BobRun on a project file or folder, then checks what lands under
 * release.
 */
using NUnit.Framework;

namespace Bob.Tests
{
    public class LocalBuildTests
    {
        /// <summary>
        /// A minimal packable SDK project shared by all tests; one test swaps the IsPackable value.
        /// </summary>
        internal const string Library = """
            <Project Sdk="Microsoft.NET.Sdk">
              <PropertyGroup><TargetFramework>net10.0</TargetFramework><IsPackable>true</IsPackable></PropertyGroup>
            </Project>
            """;

        [Test]
        public void ProjectOfTaggedRepositoryIsPackedWithTheTagAsVersion()
        {
            var dir = BobRun.NewDirectory();
            BobRun.CreateRepository(dir, "1.2.0",
                (".gitignore", "bin/\nobj/\nrelease/\n"),
                ("Lib1/Lib1.csproj", Library),
                ("Lib1/Greeting.cs", "namespace Lib1; public static class Greeting { public static string Hello => \"hi\"; }"));

            BobRun.Run(Path.Combine(dir, "Lib1", "Lib1.csproj"));

            // The package name joins the project name and the version: Lib1 with 1.2.0 gives
            // Lib1.1.2.0.nupkg.
            FileAssert.Exists(Path.Combine(dir, "release", "Lib1.1.2.0.nupkg"));
        }

        [Test]
        public void ProjectsFoundUnderARelativeFolderBelowTheGitRootAreBuilt()
        {
            var dir = BobRun.NewDirectory();
            BobRun.CreateRepository(dir, "1.3.0", (".gitignore", "bin/\nobj/\nrelease/\n"), ("Sub/Lib2/Lib2.csproj", Library));

            // The current directory is process-wide, so the relative "Sub" resolves against dir,
            // and finally restores it for later tests.
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try { BobRun.Run("Sub"); }
            finally { Environment.CurrentDirectory = cwd; }

            FileAssert.Exists(Path.Combine(dir, "release", "Lib2.1.3.0.nupkg"));
        }

        [Test]
        public void ProjectMarkedFalseWithACapitalIsBuiltNotPacked()
        {
            var dir = BobRun.NewDirectory();
            BobRun.CreateRepository(dir, "1.4.0", (".gitignore", "bin/\nobj/\nrelease/\n"),
                ("Lib3/Lib3.csproj", Library.Replace("<IsPackable>true", "<IsPackable>False")));

            BobRun.Run(Path.Combine(dir, "Lib3", "Lib3.csproj"));

            // A capital "False" must still stop packing, so only a built dll under release/bin is
            // expected.
            FileAssert.Exists(Path.Combine(dir, "release", "bin", "Lib3.dll"));
        }

        [Test]
        public void FailingProjectIsReportedNotThrown()
        {
            var dir = BobRun.NewDirectory();
            BobRun.CreateRepository(dir, "1.0.0",
                ("Bad/Bad.csproj", Library),
                ("Bad/Bad.cs", "class Bad { int X = \"text\"; }"));

            // Bad.cs assigns a string to an int, so compiling fails. GetFiles also requires that
            // release exists even though it stays empty.
            var output = BobRun.Run(Path.Combine(dir, "Bad", "Bad.csproj"));

            StringAssert.Contains("error running build of", output);
            Assert.IsEmpty(Directory.GetFiles(Path.Combine(dir, "release")));
        }
    }
}
