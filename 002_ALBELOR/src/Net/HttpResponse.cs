/*
 * Builds an HTTP/1.1 response as a raw header string plus a body, which is an in-memory byte
 * array, a stream copied afterwards, or an IMimeStreamContent that writes itself. The body comes
 * from a string, bytes, XML, a redirect or an IMimeContent. ContentBytes encodes and compresses
 * the body lazily, ContentLength adds the stream length, and HTMLHeader assembles the status,
 * connection, type, encoding, cache, date, length and extra header lines. Result, HTMLHeader,
 * ContentBytes and ContentLength each cache their first computed value, so the fields that feed
 * them must be set before the first read. For streamed content, AddMimeContent applies a Range
 * request before StreamTo copies the bytes and disposes the stream.
 */
namespace ALBELOR.Net;

using System;
using System.Buffers;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using System.Xml;

/// <summary>
/// Summary description for HttpResponse.
/// </summary>
public class HttpResponse : IProtocolResponse
{
    /// <summary>
    /// Holds the header bytes followed by the body bytes, built once on the first Result read;
    /// later changes to header or body fields do not alter it.
    /// </summary>
    private byte[] _Result;

    /// <summary>
    /// Captured in UTC at construction. The "r" format writes the value as it is with a GMT suffix,
    /// so any replacement must also be UTC.
    /// </summary>
    public DateTime Date = DateTime.UtcNow;

    /// <summary>
    /// With an ETag this selects the revalidate header; without one it selects the full cache-off
    /// block, and Expires and LastModified are then skipped.
    /// </summary>
    public bool NoCache;

    /// <summary>
    /// Written only when no ETag is set, NoCache is false and the value is not default(DateTime).
    /// </summary>
    public DateTime Expires;
    public static readonly DateTime ExpiresUnlimited = new(2100, 1, 1);

    /// <summary>
    /// Same conditions as Expires.
    /// </summary>
    public DateTime LastModified;

    public string ContentType = Header.ContentTypeHTMLUtf8;

    /// <summary>
    /// The full status line including CRLF. It is used only in the normal branch of HTMLHeader, not
    /// for redirects or UserHeader.
    /// </summary>
    public string Status = Header.StatusOK;

    /// <summary>
    /// Written inside quotes. Its presence switches HTMLHeader to the ETag cache rules.
    /// </summary>
    public string ETag;

    /// <summary>
    /// Only read when ETag is set; values of 0 or below fall back to NoCache handling.
    /// </summary>
    public int CacheMaxAge;

    // internal use for now
    public bool UseContentLength = true;

    // is the socket to be closed by the web server after this response has been sent
    public bool CloseSocket { get; set; }

    /// <summary>
    /// Ends each header line; one more after the last header closes the header block.
    /// </summary>
    public const string NewLine = "\r\n";
    private string _ContentString;
    private string _RedirectURL;

    public bool RedirectPermanent;
    /// <summary>
    /// Null means not yet built; the ContentBytes getter then derives it from _ContentString.
    /// </summary>
    private byte[] _ContentBytes;

    /// <summary>
    /// The header value without its name, for example "attachment; filename=report.pdf".
    /// </summary>
    public string ContentDisposition;
    /// <summary>
    /// Created by the first AddHeader call; stays null when no extra headers are added.
    /// </summary>
    private StringBuilder _AdditionalHeaders;

    /// <summary>
    /// Leaves every content field null, so ContentBytes yields the empty array unless content is
    /// set later.
    /// </summary>
    public HttpResponse()
    {
    }

    public byte[] Result
    {
        get
        {
            if (_Result == null)
            {
                // ContentBytes is read before HTMLHeader because encoding the body may reset
                // _Compression to None. For example, a short string built with Gzip becomes
                // uncompressed here, so the header then omits Content-Encoding instead of
                // announcing gzip.
                var bufBody = ContentBytes;
                var bufHeader = Encoding.UTF8.GetBytes(HTMLHeader);
                var bh = bufHeader.Length;
                var bc = bufBody.Length;
                _Result = new byte[bh + bc];
                System.Buffer.BlockCopy(bufHeader, 0, _Result, 0, bh);
                System.Buffer.BlockCopy(bufBody, 0, _Result, bh, bc);
            }
            return _Result;
        }
    }

    /// <summary>
    /// Setting RedirectURL also fills the body with a link page, and HTMLHeader takes the redirect
    /// branch.
    /// </summary>
    public static HttpResponse Redirect(string url, bool permanent = false) => 
        new() { RedirectURL = url, RedirectPermanent = permanent, };

    /// <summary>
    /// With preCompressed set, the bytes are kept as given while _Compression still drives the
    /// Content-Encoding header. ContentLength is fixed from the final, possibly compressed, length.
    /// </summary>
    public HttpResponse(byte[] content, HttpCompressionModes compression = HttpCompressionModes.None, bool preCompressed = false)
    {
        _Compression = compression;
        ContentBytes = preCompressed ? content : CompressIfNecessary(content);
        ContentLength = ContentBytes.Length;
        NoCache = true;
    }

    /// <summary>
    /// Returns the input unchanged for null or mode None. Below HttpRequest.MinCompressionSize it
    /// also resets _Compression to None, so no Content-Encoding header is written for the
    /// uncompressed bytes.
    /// </summary>
    private byte[] CompressIfNecessary(byte[] content)
    {
        if (content == null || _Compression == HttpCompressionModes.None) return content;
        if (content.Length < HttpRequest.MinCompressionSize)
        {
            _Compression = HttpCompressionModes.None;
            return content;
        }

        using var ms = new MemoryStream();
        Stream cs;
        switch (_Compression)
        {
            case HttpCompressionModes.Gzip:
                cs = new GZipStream(ms, CompressionMode.Compress);
                break;
            case HttpCompressionModes.Deflate:
                cs = new DeflateStream(ms, CompressionMode.Compress);
                break;
            default:
                // Reached for modes other than Gzip and Deflate, since None returned earlier.
                throw new Exception($"unknown compression mode {_Compression}");
        }

        cs.Write(content, 0, content.Length);
        // Disposing the compressor flushes its final block into ms; reading ms before this would
        // give incomplete data. MemoryStream.ToArray still works after the stream is closed.
        cs.Dispose();
        return ms.ToArray();
    }

    /// <summary>
    /// The mode announced in Content-Encoding. It may be downgraded to None once the body is built.
    /// </summary>
    HttpCompressionModes _Compression { get; set; }

    /// <summary>
    /// Encoding and compression are deferred until ContentBytes is first read.
    /// </summary>
    public HttpResponse(string content, HttpCompressionModes compression = HttpCompressionModes.None)
    {
        _ContentString = content;
        NoCache = true;
        _Compression = compression;
    }

    public HttpResponse(string title, string msg)
    {
        // Encoding runs before <br /> is inserted so that the inserted tags are not escaped. Only
        // the platform's Environment.NewLine sequence is matched.
        msg = WebUtility.HtmlEncode(msg);
        msg = msg.Replace(Environment.NewLine, "<br />" + Environment.NewLine);
        var sb = new StringBuilder();
        sb.Append("<html><title>");
        sb.Append(WebUtility.HtmlEncode(title));
        sb.Append("</title><body>");
        sb.Append(msg);
        sb.Append("</body></html>");
        _ContentString = sb.ToString();
        NoCache = true;
    }

    public string ContentXml
    {
        set
        {
            // Clears cached bytes so that the getter re-encodes the new string.
            _ContentBytes = null;
            _ContentString = value;
            ContentType = Header.ContentTypeXML;
            NoCache = true;
        }
    }

    public XmlDocument ContentXmlDocument
    {
        set
        {
            var ms = new MemoryStream();
            // The serialized document is stored directly and does not pass through
            // CompressIfNecessary.
            value.Save(ms);
            _ContentBytes = ms.ToArray();
            ContentType = Header.ContentTypeXML;
            NoCache = true;
        }
    }

    public string RedirectURL
    {
        get => _RedirectURL;
        set
        {
            _RedirectURL = value;
            // Replaces any earlier body string with the link page built from
            // Header.RedirectContent.
            _ContentString = string.Format(Header.RedirectContent, _RedirectURL);
        }
    }

    public byte[] ContentBytes
    {
        get
        {
            if (_ContentBytes == null)
            {
                // The string is encoded with HttpProtocol.ContentEncoding and then compressed if a
                // mode is set. With no string the body is empty and compression is turned off.
                if (_ContentString != null) _ContentBytes = CompressIfNecessary(HttpProtocol.ContentEncoding.GetBytes(_ContentString));
                else
                {
                    _Compression = HttpCompressionModes.None;
                    _ContentBytes = NoContent;
                }
            }
            return _ContentBytes;
        }
        // Stores bytes as given, without compression, and leaves a cached ContentLength unchanged.
        set => _ContentBytes = value;
    }

    private static byte[] NoContent = new byte[0];

    /// <summary>
    /// For example "Content-Type: text/html; charset=utf-8" followed by CRLF.
    /// </summary>
    internal string HTMLHeaderContentType => string.Format(Header.ContentType, ContentType);

    private string HTMLHeaderContentDisposition => 
        ContentDisposition == null ? string.Empty : string.Format(Header.ContentDisposition, ContentDisposition);

    private string HTMLHeaderContentEncoding =>
        _Compression switch
        {
            HttpCompressionModes.None => string.Empty,
            HttpCompressionModes.Gzip => Header.ContentEncodingGZip,
            HttpCompressionModes.Deflate => Header.ContentEncodingDeflate,
            _ => throw new Exception($"unsupported compression mode {_Compression}"),
        };

    /// <summary>
    /// Pass the line without CRLF. Lines appear after Content-Length in the order added, and only
    /// if added before HTMLHeader is first read.
    /// </summary>
    public void AddHeader(string headerline)
    {
        _AdditionalHeaders ??= new StringBuilder();
        _AdditionalHeaders.Append(headerline);
        _AdditionalHeaders.Append(NewLine);
    }

    /// <summary>
    /// Presetting _HTMLHeader makes HTMLHeader return only the status line and a blank line, with
    /// no date, length or extra headers.
    /// </summary>
    public static HttpResponse NotModified => new() { _HTMLHeader = "HTTP/1.1 304 Not Modified\r\n\r\n", };

    /// <summary>
    /// Status and header constants include their own CRLF. Entries with {0} are string.Format
    /// templates, and {0:r} renders a date in RFC 1123 form.
    /// </summary>
    public abstract class Header
    {
        public const string StatusOK = "HTTP/1.1 200 OK\r\n";
        public const string StatusPartialContent = "HTTP/1.1 206 Partial Content\r\n";
        public const string StatusNotModified = "HTTP/1.1 304 Not Modified\r\n";
        public const string StatusForbidden = "HTTP/1.1 403 Forbidden\r\n";
        public const string StatusError = "HTTP/1.1 500 Internal Server Error\r\n";
        public const string Start = "Server: content-IIS/5.0\r\n";

        public const string ConnectionClose = "Connection: close\r\n";
        public const string KeepAlive = "Connection: keep-alive\r\nProxy-Connection: keep-alive\r\n";

        public const string ContentDisposition = "Content-Disposition: {0}\r\n";
        public const string ContentType = "Content-Type: {0}\r\n";
        public const string ContentEncoding = "Content-Encoding: {0}\r\n";

        public const string ContentTypeHTML = "text/html";
        public const string ContentTypeHTMLUtf8 = "text/html; charset=utf-8";
        public const string ContentTypeImageJPG = "image/jpeg";
        public const string ContentTypeImagePNG = "image/png";
        public const string ContentTypeXML = "text/xml";
        public const string ContentTypeApplicationOctetStream = "application/octet-stream";
        public const string ContentTypeCSSUtf8 = "text/css; charset=utf-8";
        public const string ContentTypeJSUtf8 = "text/javascript; charset=utf-8";
        public const string ContentTypeTextPlain = "text/plain";

        public const string CacheOff = "Pragma: no-cache\r\nCache-Control: no-store, no-cache, must-revalidate\r\nExpires: -1\r\n";
        public const string Expires = "Expires: {0:r}\r\n";
        public const string LastModified = "Last-Modified: {0:r}\r\n";
        /// <summary>
        /// Used together with an ETag so that clients keep the copy but revalidate it each time.
        /// </summary>
        public const string NoCacheButStoreAndRevalidate = "Cache-Control: max-age=0, no-cache, must-revalidate\r\n";
        public const string CacheMaxAge = "Cache-Control: max-age={0}\r\n";
        public const string ETag = "ETag: \"{0}\"\r\n";

        public const string Date = "Date: {0:r}\r\n";
        /// <summary>
        /// Redirect lines carry their own status, server and Expires lines, so the redirect branch
        /// adds only Location and Content-Type.
        /// </summary>
        public const string TemporaryRedirect = "HTTP/1.0 307 Temporary Redirect\r\nServer: Microsoft-IIS/3.0\r\nExpires: -1\r\n";
        public const string PermanentRedirect = "HTTP/1.0 301 Moved Permanently\r\nServer: Microsoft-IIS/3.0\r\nExpires: -1\r\n";
        public const string NotFound = "HTTP/1.0 404 Not found\r\n";
        public const string Location = "Location: {0}\r\n";

        public const string ContentLength = "Content-Length: {0}\r\n";

        public const string AccessControlAllowOriginAll = "Access-Control-Allow-Origin: *\r\n";

        public const string RedirectContent = "<html><title>Redirect</title><body><h1><a href=\"{0}\">Start</a></h1></body></hmtl>";
        public const string RefreshPage = "<meta http-equiv=\"refresh\" content=\"5\" >";

        /// <summary>
        /// Built once from the ContentEncoding template.
        /// </summary>
        public static readonly string ContentEncodingGZip = string.Format(ContentEncoding, "gzip");
        public static readonly string ContentEncodingDeflate = string.Format(ContentEncoding, "deflate");
    }

    private string _HTMLHeader;
    /// <summary>
    /// When set, it replaces the status, server, connection, type and cache lines. Date,
    /// Access-Control, Content-Length and extra headers are still appended, so each line must end
    /// in CRLF.
    /// </summary>
    public string UserHeader;

    /// <summary>
    /// Cache example: ETag "abc" with CacheMaxAge 3600 gives ETag plus "max-age=3600". An ETag with
    /// 0 and NoCache gives the revalidate line. No ETag with NoCache gives the cache-off block.
    /// Otherwise Expires and Last-Modified are written when set.
    /// </summary>
    public string HTMLHeader
    {
        get
        {
            if (_HTMLHeader == null)
            {
                var sb = new StringBuilder();

                if (RedirectURL != null)
                {
                    sb.Append(RedirectPermanent ? Header.PermanentRedirect : Header.TemporaryRedirect);
                    sb.Append(string.Format(Header.Location, RedirectURL));
                    sb.Append(HTMLHeaderContentType);
                }
                else if (UserHeader != null)
                {
                    sb.Append(UserHeader);
                }
                else
                {
                    sb.Append(Status);
                    sb.Append(Header.Start);
                    
                    // CloseSocket must be decided before the first read; AddMimeContent sets it
                    // for full stream responses.
                    sb.Append(CloseSocket ? Header.ConnectionClose : Header.KeepAlive);

                    sb.Append(HTMLHeaderContentType);
                    sb.Append(HTMLHeaderContentDisposition);
                    sb.Append(HTMLHeaderContentEncoding);
                    if (ETag != null)
                    {
                        sb.Append(string.Format(Header.ETag, ETag));
                        if (CacheMaxAge > 0)
                        {
                            sb.Append(string.Format(Header.CacheMaxAge, CacheMaxAge));
                        }
                        else if (NoCache)
                        {
                            sb.Append(Header.NoCacheButStoreAndRevalidate);
                        }
                    }
                    else if (NoCache)
                    {
                        sb.Append(Header.CacheOff);
                    }
                    else
                    {
                        if (Expires != default(DateTime))
                        {
                            sb.Append(string.Format(Header.Expires, Expires));
                        }
                        if (LastModified != default(DateTime))
                        {
                            sb.Append(string.Format(Header.LastModified, LastModified));
                        }
                    }
                }

                sb.Append(string.Format(Header.Date, Date));

                sb.Append(Header.AccessControlAllowOriginAll);

                // Reading ContentLength may build ContentBytes and read ResultStream.Length unless
                // a length was set earlier.
                if (UseContentLength) sb.Append(string.Format(Header.ContentLength, ContentLength));

                if (_AdditionalHeaders != null) sb.Append(_AdditionalHeaders.ToString());

                // The empty line that ends the header block.
                sb.Append(NewLine);
                _HTMLHeader = sb.ToString();
            }
            return _HTMLHeader;
        }
    }

    /// <summary>
    /// third pluggable output option ... implements content
    /// </summary>
    private IMimeStreamContent StreamContent;

    /// <summary>
    /// can be a file stream or another result object e.g. cropping
    /// </summary>
    public Stream ResultStream { get; set; }

    /// <summary>
    /// may be set prior to HTMLHeader is computed or can be calced from content
    /// </summary>
    private long _ContentLength = -1L;

    /// <summary>
    /// -1 marks the value as not yet computed. A setter value, for example a range length from
    /// AddMimeContent, takes precedence and is cached.
    /// </summary>
    public long ContentLength
    {
        get
        {
            if (_ContentLength == -1L)
            {
                //content is always there
                long len = ContentBytes.Length;

                //also use result stream if set
                if (ResultStream != null)
                {
                    // Requires a stream that supports Length.
                    len += ResultStream.Length;
                }

                _ContentLength = len;
            }
            return _ContentLength;
        }
        set => _ContentLength = value;
    }

    public long StreamLength => ContentLength;

    /// <summary>
    /// Leaves -1 for a missing or unparsable bound. "bytes=1000-2000" gives 1000 and 2000;
    /// "bytes=-1024" gives -1 and 1024, a suffix length; "bytes=1000-" gives 1000 and -1.
    /// </summary>
    private static void ParseByteRange(HttpRequest request, out long from, out long to)
    {
        from = -1L;
        to = -1L;

        //Range: bytes=1024-90000
        string range = request.GetHeaderVal(HttpHeaderFields.Range);
        if (range == null) return;

        if (!range.StartsWith("bytes"))
        {
            // A unit other than bytes is only traced; parsing continues.
            Trace.WriteLine("unknown range: " + range);
        }

        int comma = range.IndexOf(',');
        if (comma > 0) throw new Exception("multiple byte ranges [" + range + "] not supported: " + request.FullRequestLine);

        int eq = range.IndexOf('=');
        if (eq < 0) throw new Exception("no = in range: " + range);
        // Moves past '=' so that the start value begins at the first digit.
        ++eq;
        int dash = range.IndexOf('-', eq);
        if (dash < 0) throw new Exception("no - in range: " + range);

        string start = range.Substring(eq, dash - eq);
        string end = range.Substring(dash + 1);

        if (!long.TryParse(start, out from)) from = -1L;
        if (!long.TryParse(end, out to)) to = -1L;
    }

    public static bool DebugByteRange = false;

    /// <summary>
    /// as stream
    /// </summary>
    /// <param name="request"></param>
    /// <param name="content"></param>
    public void AddMimeContent(HttpRequest request, IMimeContent content)
    {
        // Assigning through the ContentBytes setter skips compression. A null Bytes leaves
        // _ContentBytes null, so the getter later falls back to _ContentString or the empty array.
        ContentType = content.MimeType;
        ContentBytes = content.Bytes;
        if (content.SetContentDisposition)
        {
            ContentDisposition = (content.ShowInBrowser ? "inline; " : "attachment; ") + "filename=" + SafeSaveName(content.SaveAsName);
        }

        // Only IMimeStreamContent gets stream or range handling; plain content is sent from
        // ContentBytes.
        StreamContent = content as IMimeStreamContent;
        if (StreamContent != null)
        {
            Stream s = StreamContent.Stream;
            if (s != null)
            {
                //compute byte start, end
                /*
                Range: bytes=-1024
                Range: bytes=1000-
                Range: bytes=1000-2000,4000-10000
                */
                long from, to;
                ParseByteRange(request, out from, out to);
                long length = s.Length;

                // A range counts as requested when either bound parsed.
                bool bRange = from != -1 || to != -1;

                //convert relative from back to absolut
                if (from == -1 && to != -1)
                {
                    // Suffix example: "bytes=-1024" on a 5000-byte file gives from 3976 and to
                    // 4999. A suffix larger than the file starts at 0.
                    from = Math.Max(0L, length - to);
                    to = length - 1L;
                }

                if (from == -1)
                {
                    from = 0;
                }

                //seek if wrong position
                if ((s.Position != from) && (from > 0))
                {
                    s.Seek(from, SeekOrigin.Begin);
                }

                // Clamps an open or oversized end. "bytes=1000-" on 5000 bytes gives to = 4999.
                if (to == -1 || to >= length)
                {
                    to = length - 1;
                }

                //set content range header
                if (bRange)
                {
                    //206 partial content ... more tolerant than after html 5 video
                    Status = Header.StatusPartialContent;
                    // For that example this produces "bytes 1000-4999/5000".
                    string hdr = $"Content-Range: bytes {from}-{to}/{length}";
                    AddHeader(hdr);
                }

                ResultStream = s;

                // Overrides the computed length. In the example 4999 - 1000 + 1 = 4000, and body
                // bytes are not added.
                ContentLength = to - from + 1L;

                if (!bRange)
                {
                    // close socket only if it's a full response
                    // why ... since sometimes we have more bytes in the tcp buffer than the content ... plain http1.1 does not allow that
                    CloseSocket = true;
                }
            }
            else
            {
                // With no stream, no Content-Length is sent, so the closed connection marks the
                // end of the body written by StreamContent.StreamTo.
                UseContentLength = false;
                CloseSocket = true;
            }
        }
    }

    /// <summary>
    /// sends the result stream or the stream content to the client
    /// 
    /// Range in response
    /// Content-Range: bytes 88080384-146800639/146800640
    /// </summary>
    /// <param name="outputStream"></param>
    public void StreamTo(Stream outputStream)
    {
        // Writes only the stream part; the header and ContentBytes are carried by Result.
        if (ResultStream != null)
        {
            if (AsyncStreaming)
            {
                // The returned task is waited on, so this call returns only after the copy ends.
                StreamToAsync(outputStream, ContentLength).GetAwaiter().GetResult();
            }
            else
            {
                StreamTo(outputStream, ContentLength);
            }
        }
        else
        {
            StreamContent?.StreamTo(outputStream);
        }
    }

    private const int StreamCopyBufferSize = 65536;                  // Plain file IO should be 65536

    /// <summary>
    /// Copies until len bytes are sent or the source ends early. The finally block disposes
    /// ResultStream, so a response can be streamed only once.
    /// </summary>
    private void StreamTo(Stream outputStream, long len)
    {
        long remains = len;

        int bufSize = StreamCopyBufferSize;
        if (bufSize < 262144) bufSize = 262144;  // using larger bufsize than 64kB since we use send/recv on this stream and 256*1024 is a sweet spot

        // Rent may return a larger array; each read is still capped at bufSize.
        byte[] buf = ArrayPool<byte>.Shared.Rent(bufSize);
        try
        {
            while (remains > 0L)
            {
                // The cast is safe because remains is at most bufSize in that branch.
                int toRead = remains > bufSize ? bufSize : (int)remains;

                int read = ResultStream.Read(buf, 0, toRead);
                if (read <= 0) break;
                outputStream.Write(buf, 0, read);
                remains -= read;
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buf);
            ResultStream?.Dispose();
        }
    }

    /// <summary>
    /// Same copy loop as the synchronous version, but with 64 KB reads.
    /// </summary>
    private async Task StreamToAsync(Stream outputStream, long len)
    {
        long remains = len;

        int bufSize = StreamCopyBufferSize;

        byte[] buf = ArrayPool<byte>.Shared.Rent(bufSize);
        try
        {
            while (remains > 0L)
            {
                int toRead = remains > bufSize ? bufSize : (int)remains;

                int read = await ResultStream.ReadAsync(buf, 0, toRead);
                if (read <= 0) break;
                await outputStream.WriteAsync(buf, 0, read);
                remains -= read;
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buf);
            ResultStream?.Dispose();
        }
    }

    /// <summary>
    /// Keeps only ASCII letters, digits and dots; "my file (1).pdf" becomes "my_file__1_.pdf". A
    /// null or empty name becomes "file.txt".
    /// </summary>
    public static string SafeSaveName(string savename)
    {
        if (string.IsNullOrEmpty(savename))
        {
            return "file.txt";
        }

        // we use "\"" to quote the filename in the content-disposition so we can't have that charater in the save name
        var sb = new StringBuilder(savename.Length);
        foreach (char ch in savename)
        {
            if (ch <= 127 && ch != '"' && (char.IsLetterOrDigit(ch) || ch == '.'))
            {
                sb.Append(ch);
            }
            else
            {
                sb.Append("_");
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Selects StreamToAsync in StreamTo; the caller still blocks until the copy ends.
    /// </summary>
    public bool AsyncStreaming;

    /// <summary>
    /// Name and value are written as given, for example "Set-Cookie: sid=42; Path=/". This must be
    /// called before HTMLHeader is built.
    /// </summary>
    public void SetCookie(string name, string val, string path = null)
    {
        var cookieString = "Set-Cookie: " + name + "=" + val;
        if (path != null) cookieString += "; Path=" + path;
        AddHeader(cookieString);
    }
}
