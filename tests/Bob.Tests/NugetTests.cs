using NUnit.Framework;

namespace Bob.Tests
{
    public class NugetTests
    {
        [Test]
        public void ListNugetPackagesNamesTheNewestVersionOfEachPackage()
        {
            // Each package is listed with its newest version only.
            var output = BobRun.Run("ListNugetPackages");

            StringAssert.Contains("Lib1 1.1.0", output);
            StringAssert.Contains("Tool2 0.3.0", output);
            StringAssert.DoesNotContain("Lib1 1.0.0", output);
        }

        [Test]
        public void NuGetVersionGivesTheNewestVersionAndNothingForAnUnknownPackage()
        {
            // Names are comma-separated; an unknown name is printed with an empty version.
            var output = BobRun.Run("NuGetVersion=Lib1,Nope");

            StringAssert.Contains("Lib1 1.1.0", output);
            StringAssert.Contains("Nope " + Environment.NewLine, output);
        }
    }
}
