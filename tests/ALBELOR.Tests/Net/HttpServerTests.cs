using System.IO.Compression;
using System.Net;
using ALBELOR.Net;
using NUnit.Framework;

namespace ALBELOR.Tests.Net
{
    public class HttpServerTests
    {
        [Test]
        public void PagesFilesRedirectsAndConditionalRequestsAreServed()
        {
            var dir = Path.Combine(Path.GetTempPath(), "albelor-http-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "data.bin");
            var data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, data);
            var text = string.Concat(Enumerable.Repeat("hello world ", 100));
            // The threshold is static. At 100 the page of 1200 characters ("hello world " is 12
            // characters, times 100) is compressed. The finally block restores it.
            var minCompressionSize = HttpRequest.MinCompressionSize;
            HttpRequest.MinCompressionSize = 100;
            // the callback answers the way a server using the library does
            var listener = new ProtocolSocket(new IPAddressAndPort("127.0.0.1:0"), request =>
            {
                // Only requests that are fully read and are HTTP get an answer; otherwise null is
                // returned.
                if (!(request is HttpRequest { Ready: true } http))
                    return null;
                switch (http.FileName)
                {
                    case "page":
                        if (http.IfNoneMatch == "v1")
                            return HttpResponse.NotModified;
                        var page = new HttpResponse(text, http.AcceptCompression) { ETag = "v1" };
                        page.SetCookie("sid", "abc", "/");
                        return page;
                    case "data.bin":
                        var file = new HttpResponse { AsyncStreaming = http["async"] != null };
                        file.AddMimeContent(http, new SimpleFileStream(path));
                        return file;
                    default:
                        return HttpResponse.Redirect("/page");
                }
            });
            try
            {
                var root = new Uri($"http://127.0.0.1:{listener.ListenerPort}/");
                var cookies = new CookieContainer();
                // Error and 304 answers throw WebException, so the attached response is returned
                // for its status to be checked. The shared cookie container carries the sid cookie
                // across calls.
                HttpWebResponse Get(string relative, Action<HttpWebRequest> setup = null)
                {
                    var request = (HttpWebRequest)WebRequest.Create(new Uri(root, relative));
                    request.Timeout = 5000;
                    request.CookieContainer = cookies;
                    setup?.Invoke(request);
                    try
                    {
                        return (HttpWebResponse)request.GetResponse();
                    }
                    catch (WebException e) when (e.Response != null)
                    {
                        return (HttpWebResponse)e.Response;
                    }
                }

                string etag;
                // No automatic decompression is set, so the gzip body is unpacked by hand.
                using (var page = Get("page", r => r.Headers["Accept-Encoding"] = "gzip"))
                using (var reader = new StreamReader(new GZipStream(page.GetResponseStream(), CompressionMode.Decompress)))
                {
                    Assert.AreEqual("gzip", page.ContentEncoding);
                    Assert.AreEqual(text, reader.ReadToEnd());
                    etag = page.Headers["ETag"];
                }
                Assert.AreEqual("sid=abc", cookies.GetCookieHeader(root));

                using (var again = Get("page", r => r.Headers["If-None-Match"] = etag))
                    Assert.AreEqual(HttpStatusCode.NotModified, again.StatusCode);

                // Any unknown name is redirected to /page, and the client follows the redirect
                // itself.
                using (var moved = Get("old"))
                using (var reader = new StreamReader(moved.GetResponseStream()))
                {
                    Assert.AreEqual("/page", moved.ResponseUri.AbsolutePath);
                    Assert.AreEqual(text, reader.ReadToEnd());
                }

                // The range is inclusive, so 100 to 199 is 100 bytes.
                using (var part = Get("data.bin", r => r.AddRange(100, 199)))
                using (var bytes = new MemoryStream())
                {
                    part.GetResponseStream().CopyTo(bytes);
                    Assert.AreEqual(HttpStatusCode.PartialContent, part.StatusCode);
                    Assert.AreEqual("bytes 100-199/1000", part.Headers["Content-Range"]);
                    CollectionAssert.AreEqual(data.Skip(100).Take(100).ToArray(), bytes.ToArray());
                }

                // the asynchronous copy is sent whole before the connection closes
                using (var whole = Get("data.bin?async=1", r => r.ReadWriteTimeout = 5000))
                using (var bytes = new MemoryStream())
                {
                    whole.GetResponseStream().CopyTo(bytes);
                    CollectionAssert.AreEqual(data, bytes.ToArray());
                }

                // a suffix range longer than the file gives the whole file
                using (var whole = Get("data.bin", r => { r.AddRange(-2000); r.ReadWriteTimeout = 5000; }))
                using (var bytes = new MemoryStream())
                {
                    Assert.AreEqual("bytes 0-999/1000", whole.Headers["Content-Range"]);
                    whole.GetResponseStream().CopyTo(bytes);
                    CollectionAssert.AreEqual(data, bytes.ToArray());
                }
            }
            finally
            {
                HttpRequest.MinCompressionSize = minCompressionSize;
                // The listener is closed before the directory holding the served file is deleted.
                listener.Close();
                Directory.Delete(dir, true);
            }
        }
    }
}
