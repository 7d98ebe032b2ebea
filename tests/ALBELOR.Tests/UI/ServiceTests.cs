using System;
using System.Threading;
using ALBELOR.UI.Manager;
using Microsoft.Extensions.Hosting;
using NUnit.Framework;

namespace ALBELOR.Tests.UI
{
    public class ServiceTests
    {
        /// <summary>
        /// Records the calls the host makes; Service is set by the host.
        /// </summary>
        class SampleApplication : IServiceApplication
        {
            public Service Service { get; set; }
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Quitted = new ManualResetEventSlim();
            public void RunInternal() => Started.Set();
            public void Quit() => Quitted.Set();
        }

        [Test]
        public void HostedApplicationIsStartedAndToldToQuitWhenTheHostStops()
        {
            var application = new SampleApplication();
            using var host = Service.CreateHostBuilder(new string[0], application).Build();

            // RunInternal may run on another thread, so the test waits on its event.
            host.StartAsync().Wait(10000);
            Assert.IsTrue(application.Started.Wait(10000), "RunInternal was not called");
            Assert.IsNotNull(application.Service);

            // Stopping the host must reach the application's Quit.
            Assert.IsTrue(host.StopAsync().Wait(10000));
            Assert.IsTrue(application.Quitted.Wait(10000), "Quit was not called");
        }
    }
}
