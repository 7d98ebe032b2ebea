using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using ALBELOR.Net;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class UploaderTests
    {
        [Test]
        public void FieldsAndFilesArePostedAsMultipartForm()
        {
            var dir = Path.Combine(Path.GetTempPath(), "albelor-upload-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "bericht.txt");
            File.WriteAllText(file, "Umsatz März: 1.234 €");
            // Latin-1 maps each byte to one character, so bodies compare byte for byte as strings.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            // The handler runs on the server's thread; the test takes the posts from this queue.
            var posts = new BlockingCollection<(string ContentType, string Body)>();
            var server = new ProtocolSocket(new IPAddressAndPort("127.0.0.1:0"), request =>
            {
                if (!(request is HttpRequest { Ready: true } http))
                    return null;
                posts.Add((http.ContentType, latin1.GetString(http.ContentBytes)));
                return new HttpResponse("ok");
            });
            try
            {
                var uri = new Uri($"http://127.0.0.1:{server.ListenerPort}/upload");
                var fields = new StringDictionary { { "kunde", "4711" } };
                // Text fields come first, then each upload in the given order, from a file or from
                // bytes.
                using (var response = HttpUpload.Upload(uri, fields, null, null, new UploadSpec(file, "bericht"), new UploadSpec(new byte[] { 0, 1, 0xFF }, "roh.bin", "daten")))
                    Assert.AreEqual(HttpStatusCode.OK, response.StatusCode);

                Assert.IsTrue(posts.TryTake(out var post, 10000));
                StringAssert.StartsWith("multipart/form-data; boundary=", post.ContentType);
                // Parts are separated by "--" plus the boundary parameter.
                var boundary = "--" + post.ContentType.Substring("multipart/form-data; boundary=".Length);
                // Each part ends with CRLF, and the closing boundary has a trailing "--".
                Assert.AreEqual(
                    boundary + "\r\nContent-Disposition: form-data; name=\"kunde\"\r\n\r\n4711\r\n" +
                    boundary + "\r\nContent-Disposition: form-data; name=\"bericht\"; filename=\"bericht.txt\"\r\nContent-Type: application/octet-stream\r\n\r\n" +
                    latin1.GetString(File.ReadAllBytes(file)) + "\r\n" +
                    boundary + "\r\nContent-Disposition: form-data; name=\"daten\"; filename=\"roh.bin\"\r\nContent-Type: application/octet-stream\r\n\r\n" +
                    "\u0000\u0001\u00FF\r\n" + boundary + "--\r\n",
                    post.Body);

                // the asynchronous uploader: progress up to Done, then the file is deleted
                var done = new ManualResetEventSlim();
                // The last argument makes the uploader delete the file after a successful upload.
                var uploader = new Uploader(uri.ToString(), file, true);
                uploader.Done += (s, e) => done.Set();
                uploader.Run();
                Assert.IsTrue(done.Wait(10000));
                // Progress ends at 100 percent.
                Assert.AreEqual(100, uploader.Percentage);
                Assert.IsTrue(posts.TryTake(out post, 10000));
                StringAssert.Contains("filename=\"bericht.txt\"", post.Body);
                // WriteAllText wrote UTF-8 and the file is sent raw, so its UTF-8 bytes appear in
                // the body.
                StringAssert.Contains(latin1.GetString(Encoding.UTF8.GetBytes("Umsatz März: 1.234 €")), post.Body);
                // Done is raised before the file is deleted, on the uploader's thread.
                Assert.IsTrue(SpinWait.SpinUntil(() => !File.Exists(file), 5000));
            }
            finally
            {
                server.Close();
                Directory.Delete(dir, true);
            }
        }

        [Test]
        public void CancelledUploadIsReportedAndKeepsTheFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "albelor-upload-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "bericht.txt");
            File.WriteAllText(file, "Umsatz");
            // takes the connection but never answers, so the upload is still running when cancelled
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var done = new ManualResetEventSlim();
                EventArgs args = null;
                // The same delete flag is set, yet a cancelled upload must leave the file.
                var uploader = new Uploader($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/upload", file, true);
                uploader.Done += (s, e) => { args = e; done.Set(); };
                uploader.Run();
                // Cancel right after Run, while the request still waits for an answer.
                uploader.Cancel();
                Assert.IsTrue(done.Wait(10000));
                // Done also fires on cancel, carrying Cancelled in AsyncCompletedEventArgs.
                Assert.IsTrue((args as System.ComponentModel.AsyncCompletedEventArgs)?.Cancelled == true);
                // SpinUntil returning false after one second means the file was still there.
                Assert.IsFalse(SpinWait.SpinUntil(() => !File.Exists(file), 1000));
            }
            finally
            {
                listener.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
