using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class AppArgumentsTests
    {
        /// <summary>
        /// A command line with two positionals, the three switch forms, a quoted value and a bare
        /// switch at the very end (which must not be lost).
        /// </summary>
        [Test]
        public void CommandLineIsSplitIntoPositionalsAndSwitches()
        {
            var args = new AppArguments("build x.csproj /port=80 -Name:\"a b\" key=v \"\"q\"\" verbose", 2);

            Assert.AreEqual("build", args.Command);
            Assert.AreEqual("x.csproj", args[1]);
            Assert.IsNull(args[2]);
            Assert.AreEqual(80, args.GetInt("PORT"));
            Assert.AreEqual("a b", args["name"]);
            Assert.AreEqual("v", args["missing", "key"]);
            Assert.IsTrue(args.Exists("verbose"));
            Assert.IsNull(args["other"]);
            CollectionAssert.AreEqual(new[] { "build", "x.csproj", "/port=80", "-Name:a b", "key=v", "\"q\"", "verbose" }, args.RawArguments);
            Assert.AreEqual("build x.csproj /port=80 \"-Name:a b\" key=v \"q\" verbose", args.CommandLine);
        }
    }
}
