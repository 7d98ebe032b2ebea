using System.Diagnostics;
using ALBELOR.Net;
using ALBELOR.Sys;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class UpdateManagerTests
    {
        [Test]
        public void UpdateIsFetchedBesideTheAppAndItsUpdaterStarted()
        {
            var exe = UpdateManager.CurrentAppLocation;
            var appDir = Path.GetDirectoryName(exe);
            // the update goes into the folder beside the app's folder
            var tempDir = appDir + ".tmp";
            var source = Path.Combine(Path.GetTempPath(), "albelor-update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(source, "data"));
            File.WriteAllText(Path.Combine(source, "data", "config.txt"), "version=2");
            // the updater is the new version of the app: here a script noting how it was started
            var updater = Path.Combine(source, Path.GetFileName(exe));
            File.WriteAllText(updater, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/started.txt\"\n");
            Process.Start("chmod", "+x \"" + updater + "\"").WaitForExit();
            var zip = Path.Combine(source, "update.zip");
            using (var zipStream = new ZipOutputStream(File.Create(zip)))
            {
                zipStream.PutNextEntry(new ZipEntry("data/config.txt"));
                zipStream.Write(new byte[] { (byte)'v', (byte)'3' }, 0, 2);
            }
            var withLength = true;
            var server = new ProtocolSocket(new IPAddressAndPort("127.0.0.1:0"), request =>
            {
                if (!(request is HttpRequest { Ready: true } http))
                    return null;
                var response = new HttpResponse();
                response.AddMimeContent(http, new SimpleFileStream(zip));
                response.UseContentLength = withLength;
                return response;
            });
            if (Directory.Exists(tempDir))
                Directory.Delete(tempDir, true);
            try
            {
                // from a folder: copied, then the updater in it is started
                var manager = new UpdateManager(source);
                Assert.IsTrue(manager.Run());
                Assert.AreEqual(UpdateManager.States.Ready, manager.State);
                Assert.AreEqual("version=2", File.ReadAllText(Path.Combine(tempDir, "data", "config.txt")));
                var started = Path.Combine(tempDir, "started.txt");
                for (int i = 0; i < 100 && !File.Exists(started); i++)
                    Thread.Sleep(100);
                Assert.AreEqual(UpdateManager.InstallUpdateCommand + "=" + appDir + " " + UpdateManager.WaitForProcessArg + "=" + Process.GetCurrentProcess().Id,
                    File.ReadAllText(started).Trim());

                // from a URL naming a zip: downloaded and expanded (off Windows the expanded files are
                // not executable, so the updater start that follows fails there)
                Directory.Delete(tempDir, true);
                Assert.IsTrue(new UpdateManager($"http://127.0.0.1:{server.ListenerPort}/update?update.zip").Run());
                Assert.AreEqual("v3", File.ReadAllText(Path.Combine(tempDir, "data", "config.txt")));

                // the same without a Content-Length header: the body ends when the server closes
                Directory.Delete(tempDir, true);
                withLength = false;
                Assert.IsTrue(new UpdateManager($"http://127.0.0.1:{server.ListenerPort}/update?update.zip").Run());
                Assert.AreEqual("v3", File.ReadAllText(Path.Combine(tempDir, "data", "config.txt")));
            }
            finally
            {
                server.Close();
                Directory.Delete(source, true);
                if (Directory.Exists(tempDir))
                    Directory.Delete(tempDir, true);
            }
        }

        // a zip written to a stream that cannot seek stores each entry's size after its data
        class UnseekableStream : MemoryStream { public override bool CanSeek => false; }

        [Test]
        public void UnzipExpandsFolderEntriesAndEntriesSizedAfterTheirData()
        {
            var target = Path.Combine(Path.GetTempPath(), "albelor-unzip-" + Guid.NewGuid().ToString("N"));
            var zip = new UnseekableStream();
            using (var zipStream = new ZipOutputStream(zip))
            {
                zipStream.PutNextEntry(new ZipEntry("docs/"));
                zipStream.PutNextEntry(new ZipEntry("docs/readme.txt"));
                zipStream.Write(new byte[] { (byte)'v', (byte)'3' }, 0, 2);
            }
            try
            {
                UpdateManager.UnzipToPath(zip.ToArray(), target);
                Assert.AreEqual("v3", File.ReadAllText(Path.Combine(target, "docs", "readme.txt")));
            }
            finally
            {
                if (Directory.Exists(target))
                    Directory.Delete(target, true);
            }
        }
    }
}
