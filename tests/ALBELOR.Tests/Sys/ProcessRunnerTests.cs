using System.Collections.Generic;
using System.IO;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class ProcessRunnerTests
    {
        class SlowStream : MemoryStream
        {
            public override void Write(byte[] buffer, int offset, int count)
            {
                System.Threading.Thread.Sleep(20);
                base.Write(buffer, offset, count);
            }
        }

        [Test]
        public void RunsAScriptWithoutExecuteBitAndCapturesOutputAndExitCode()
        {
            var dir = Path.Combine(Path.GetTempPath(), "prt-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                // Written without the execute bit: the runner has to set it before starting.
                var script = Path.Combine(dir, "greet.sh");
                File.WriteAllText(script, "#!/bin/sh\necho \"hello $1\"\necho \"oops $2\" >&2\nexit 4\n");

                var runner = new ProcessRunner(script, "alice", "bob");
                var output = runner.Run();

                CollectionAssert.AreEquivalent(new[] { "hello alice", "oops bob" }, output);
                Assert.AreEqual(4, runner.ExitCode);

                // Commands go to the process's stdin line by line.
                var shell = new ProcessRunner("/bin/sh", new List<string> { "echo from stdin", "exit 2" });
                CollectionAssert.AreEqual(new[] { "from stdin" }, shell.Run());
                Assert.AreEqual(2, shell.ExitCode);

                // Environment names keep their case; binary output arrives whole.
                var env = new ProcessRunner("/bin/sh", new List<string> { "echo $CORE_FOO", "exit 0" });
                env.SetEnvironment("CORE_FOO", "bar");
                CollectionAssert.AreEqual(new[] { "bar" }, env.Run());
                var binary = new SlowStream();
                new ProcessRunner("head", "-c", "2000000", "/dev/zero") { BinaryOutputStream = binary }.Run();
                Assert.AreEqual(2000000, binary.ToArray().Length);

                // A program that cannot be started reports why, not a follow-up error of the cleanup.
                Assert.Throws<System.ComponentModel.Win32Exception>(() => new ProcessRunner("no-such-program-" + Path.GetRandomFileName()).Run());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
