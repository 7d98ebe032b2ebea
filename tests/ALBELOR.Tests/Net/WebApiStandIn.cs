using System.Diagnostics;
using System.Net;
using NUnit.Framework;

namespace ALBELOR.Tests.Net
{
    /// <summary>
    /// Starts stubs/webapi/webapi_standin.py on a free port for the fixture and makes it this test
    /// process's HTTP proxy, as http_proxy does for a program started with it; both runtimes read
    /// http_proxy once, so the default proxy already made is swapped too. Restored afterwards.
    /// </summary>
    public abstract class WebApiStandIn
    {
        protected string StandInUrl;
        Process standIn;
        string oldEnvProxy;
        IWebProxy oldProxy;

        [OneTimeSetUp]
        public void StartStandIn()
        {
            var dir = new DirectoryInfo(TestContext.CurrentContext.TestDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "webapi", "webapi_standin.py")))
                dir = dir.Parent;
            Assert.IsNotNull(dir, "stubs/webapi/webapi_standin.py not found above the test directory");
            var script = Path.Combine(dir.FullName, "stubs", "webapi", "webapi_standin.py");
            standIn = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" --port 0")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            var line = standIn.StandardOutput.ReadLine() ?? "";
            StandInUrl = line.Substring(line.IndexOf("http://", StringComparison.Ordinal));
            oldEnvProxy = Environment.GetEnvironmentVariable("http_proxy");
            oldProxy = WebRequest.DefaultWebProxy;
            Environment.SetEnvironmentVariable("http_proxy", StandInUrl);
            WebRequest.DefaultWebProxy = new WebProxy(StandInUrl);
        }

        [OneTimeTearDown]
        public void StopStandIn()
        {
            WebRequest.DefaultWebProxy = oldProxy;
            Environment.SetEnvironmentVariable("http_proxy", oldEnvProxy);
            if (standIn != null && !standIn.HasExited)
                standIn.Kill();
            standIn?.WaitForExit(5000);
            standIn?.Dispose();
        }
    }
}
