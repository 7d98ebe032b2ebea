using System.Collections.Concurrent;
using ALBELOR.Canon;
using NUnit.Framework;

namespace ALBELOR.Tests.Canon
{
    public class ControlTests
    {
        /// <summary>
        /// The folder of the stand-in helper stubs/canon/CanonHost (built with the tests).
        /// </summary>
        private static string CanonHostDirectory()
        {
            // Walks up from the test output folder through each parent, so the helper is found
            // wherever the runner puts the build output. If no ancestor holds a built helper, the
            // test fails.
            for (var dir = new DirectoryInfo(TestContext.CurrentContext.TestDirectory); dir != null; dir = dir.Parent)
            {
                var bin = Path.Combine(dir.FullName, "stubs", "canon", "CanonHost", "bin");
                if (Directory.Exists(bin))
                {
                    // Several build configurations can each leave a CanonHost.exe behind; the one
                    // written most recently is used.
                    var exe = Directory.GetFiles(bin, "CanonHost.exe", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
                    if (exe != null)
                        return Path.GetDirectoryName(exe);
                }
            }
            // Assert.Fail throws, so the return below is never reached; it only satisfies the
            // compiler.
            Assert.Fail("stubs/canon/CanonHost is not built");
            return null;
        }

        [Test]
        public void CameraStatusPictureAndLiveViewWindowComeFromTheHelper()
        {
            // Uses a fresh folder per run, which the finally block deletes, so earlier pictures
            // are never seen.
            var pictures = Path.Combine(Path.GetTempPath(), "albelor-canon-" + Guid.NewGuid().ToString("N"));
            var path = Environment.GetEnvironmentVariable("PATH");
            // Control starts "CanonHost.exe" by name: found on PATH
            Environment.SetEnvironmentVariable("PATH", CanonHostDirectory() + Path.PathSeparator + path);
            // Set before Start so the helper process inherits it; the picture check below expects
            // the file inside this folder.
            Environment.SetEnvironmentVariable("CANONHOST_PICTURES", pictures);
            var status = new BlockingCollection<ALBELOR.Canon.Message>();
            var received = new BlockingCollection<PictureInfo>();
            var handles = new BlockingCollection<long>();
            var control = new Control();
            control.Status += status.Add;
            control.Picture += received.Add;
            control.WindowHandleChanged += handles.Add;
            try
            {
                control.Start();
                // Every wait is capped at 10 seconds, so a helper that never reports fails the
                // test instead of hanging it.
                Assert.IsTrue(status.TryTake(out var added, 10000));
                Assert.AreEqual(ALBELOR.Canon.Message.CameraAdded, added);
                // Start opens the session by itself
                Assert.IsTrue(status.TryTake(out var connected, 10000));
                Assert.AreEqual(ALBELOR.Canon.Message.CameraConnected, connected);
                Assert.IsTrue(control.CameraReady);

                control.TakePicture();
                Assert.IsTrue(received.TryTake(out var picture, 10000));
                Assert.AreEqual(Path.Combine(pictures, "IMG_0001.JPG"), picture.FileName);
                // The event's data must match the file on disk byte for byte and begin with the
                // JPEG start-of-image marker FF D8.
                CollectionAssert.AreEqual(File.ReadAllBytes(picture.FileName), picture.Data);
                Assert.AreEqual(new byte[] { 0xFF, 0xD8 }, picture.Data.Take(2).ToArray());

                control.StartLiveView();
                Assert.IsTrue(handles.TryTake(out var handle, 10000));
                Assert.AreNotEqual(0L, handle);
                // Live view reports a nonzero handle that Control also exposes; stopping it
                // reports 0.
                Assert.AreEqual(handle, control.HostWindowHandle);
                control.StopLiveView();
                Assert.IsTrue(handles.TryTake(out handle, 10000));
                Assert.AreEqual(0L, handle);
            }
            finally
            {
                // Cleanup runs even after a failed assertion. PATH and CANONHOST_PICTURES are
                // process-wide, so leaving them set would reach later tests.
                control.Close();
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("CANONHOST_PICTURES", null);
                if (Directory.Exists(pictures))
                    Directory.Delete(pictures, true);
            }
        }

        [Test]
        public void StartReturnsWhenTheHelperEndsBeforeConnecting()
        {
            // Assume makes the test inconclusive, not failed, where /bin/false is absent.
            // /bin/false exits at once with a nonzero code.
            Assume.That(File.Exists("/bin/false"), "needs /bin/false to stand for a helper that ends at once");
            var dir = Path.Combine(Path.GetTempPath(), "albelor-canon-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Copied under the helper's name so that the PATH lookup for CanonHost.exe starts it.
            File.Copy("/bin/false", Path.Combine(dir, "CanonHost.exe"));
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + path);
            var errors = new BlockingCollection<string>();
            var control = new Control();
            control.Error += errors.Add;
            try
            {
                // Start runs on a task with a 10-second wait. If Start blocked waiting for a
                // connection that never comes, Wait returns false and the test fails instead of
                // hanging.
                Assert.IsTrue(Task.Run(control.Start).Wait(10000));
                Assert.IsTrue(errors.TryTake(out _, 10000));
            }
            finally
            {
                control.Close();
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }
    }
}
