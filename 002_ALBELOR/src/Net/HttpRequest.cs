/*
 * Parses an incoming HTTP request piece by piece from socket buffers and exposes its request line,
 * headers, body and derived URLs. Read drives a small state machine. Header lines are collected
 * into Header until the blank line, then the body is gathered in Content until ContentLength bytes
 * are present, and the state becomes Ready. Most accessors are lazy and cache their result in a
 * field. The request line is split once by ParseHeaderCommand into method, path, hash, root path
 * and query, so these should be read only after the header is complete. Host and IP values prefer
 * InitialRequest when it is set, then proxy headers, then the request itself.
 */
namespace ALBELOR.Net;

using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;

using ALBELOR.Sys;

public class HttpRequest : ProtocolRequest
{
	public const string
	PathSeparator = "/";

	public static readonly char PathSeparatorChar = PathSeparator[0];

	public string PathName;

	/// <summary>
	/// Built once by FullInfo and never reset, so it reflects the request as it was on first use.
	/// </summary>
	string _FullInfo;

	public override string LogInfo => FullInfo;

	string _Method;
	string _FullRequestLine;
	string _UserAgent;
	string _AcceptEncoding;
	internal Buffer Content;
	protected string _ContentText;
	protected byte[] _ContentBytes;

	private static readonly byte[] EmptyBytes = new byte[0];

	public ALBELOR.Sys.IArguments Arguments => HeaderAction;

	/// <summary>
	/// Raw header lines in arrival order; Header[0] is the request line split by
	/// ParseHeaderCommand, the others are looked up by key prefix.
	/// </summary>
	public List<string> Header = [];

	public const string ContentTypeFormData = "multipart/form-data";
	public const string ContentTypeBinary = "application/octet-stream";
	public const string ContentTypeText = "text/plain";

	/// <summary>
	/// -1 means not yet read; when the header is absent ContentLength returns 0 without caching, so
	/// the lookup repeats on each call.
	/// </summary>
	protected int _ContentLength = -1;

	/// <summary>
	/// Set from the query string only when the request line contains '?', otherwise it stays null.
	/// </summary>
	public HttpAction HeaderAction;

	public const string UrlQuerySeparator = "?";

	public const string UrlQueryArgumentSeparator = "&";

	public const string HttpProtocolPrefix = "http://";
	public const string HttpsProtocolPrefix = "https://";

	public bool HasHashSeparator;

	/// <summary>
	/// The initial request wins, then the forwarded-host header, then Host.
	/// </summary>
	public string RealHost => InitialRequest?.RealHost ?? (ForwardedHost ?? Host);

	public string RealHostName => GetHostName(RealHost);

	public HttpRequest InitialRequest;

	/// <summary>
	/// The initial request wins, then the real-IP header, then the address the base class reports.
	/// </summary>
	public override string RemoteIP => InitialRequest?.RemoteIP ?? (RealIP ?? base.RemoteIP);

	public HttpRequest(ProtocolSocket socket) : base(socket)
	{
	}

	public string FullInfo
	{
		get
		{
			if (_FullInfo == null)
			{
				var sb = new System.Text.StringBuilder();
				sb.Append(RemoteIP);
				if (this.Socket != null)
				{
					sb.Append(SecureWithProxy ? '@' : '#');
					sb.Append(this.Socket.Id);
				}
				string forwardedFor = ForwardedFor;
				if (forwardedFor != null)
				{
					sb.Append('/');
					sb.Append(forwardedFor);
				}
				if (this.FullRequestLine != null)
				{
					sb.Append(' ');
					sb.Append(this.FullRequestLine);
				}
				this._FullInfo = sb.ToString();
			}
			return _FullInfo;
		}
	}

	public string Method
	{
		get
		{
			if (_Method == null)
			{
				ParseHeaderCommand();
			}
			return _Method;
		}
	}

	/// <summary>
	/// Method is lowercased during parsing, so it is compared against "get".
	/// </summary>
	public bool IsGet => Method == "get";

	public string FullRequestLine
	{
		get
		{
			if (_FullRequestLine == null)
			{
				ParseHeaderCommand();
			}
			return _FullRequestLine;
		}
	}

	public HttpClientTypes ClientType
	{
		get
		{
			// Substring checks are ordinal and case-sensitive against the lowercase markers; IE6
			// is tested before IE7, and both before gecko.
			string userAgent = this.UserAgent;
			HttpClientTypes httpClientType = HttpClientTypes.Other;
			if (userAgent != null)
			{
				if (userAgent.Contains("msie 6.0"))
				{
					httpClientType = HttpClientTypes.IE6;
				}
				else if (userAgent.Contains("msie 7.0"))
				{
					httpClientType = HttpClientTypes.IE7;
				}
				else if (userAgent.Contains("gecko"))
				{
					httpClientType = HttpClientTypes.Firefox;
				}
			}
			return httpClientType;
		}
	}

	public int ContentLength
	{
		get
		{
			if (_ContentLength == -1)
			{
				string intStr = GetHeaderVal(HttpHeaderFields.ContentLength);
				if (intStr == null)
				{
					return 0;
				}
				// Convert.ToInt32 throws on a value that is not a number.
				_ContentLength = System.Convert.ToInt32(intStr);
			}
			return _ContentLength;
		}
	}

	private int _ChunkSize = -1;

	private int ChunkSize
	{
		get
		{
			// Only used to size the binary body buffer; 0 when the header is absent.
			if (_ChunkSize == -1)
			{
				string intStr = GetHeaderVal(HttpHeaderFields.ChunkSize);
				if (intStr == null)
				{
					return 0;
				}
				_ChunkSize = System.Convert.ToInt32(intStr);
			}
			return _ChunkSize;
		}
	}

	public string ContentType
	{
		get { return GetHeaderVal(HttpHeaderFields.ContentType); }
		set { SetHeaderVal(HttpHeaderFields.ContentType, value); }
	}

	public string Authorization
	{
		get { return GetHeaderVal(HttpHeaderFields.Authorization); }
		set { SetHeaderVal(HttpHeaderFields.Authorization, value); }
	}

	public string Host => GetHeaderVal(HttpHeaderFields.Host);
	public string HostName => GetHostName(Host);

	private static string GetHostName(string hostWithPort)
	{
		// Strips a port, so "example.org:8080" gives "example.org".
		return string.IsNullOrEmpty(hostWithPort) ? null : hostWithPort.Split(':')[0];
	}

	public string ForwardedHost => InitialRequest?.ForwardedHost ?? GetHeaderVal(HttpHeaderFields.ForwardedHost);
	public string ForwardedProto => InitialRequest?.ForwardedProto ?? GetHeaderVal(HttpHeaderFields.ForwardedProto);
	public string AcceptLanguage => GetHeaderVal(HttpHeaderFields.AcceptLanguage);
	public string Referer => GetHeaderVal(HttpHeaderFields.Referer);

	public string UserAgent
	{
		get
		{
			if (this._UserAgent == null)
			{
				this._UserAgent = GetHeaderVal(HttpHeaderFields.UserAgent);
			}
			return _UserAgent;
		}
		set
		{
			this._UserAgent = value;
			SetHeaderVal(HttpHeaderFields.UserAgent, value);
		}
	}

	public string AcceptEncoding
	{
		get
		{
			if (this._AcceptEncoding == null)
			{
				this._AcceptEncoding = GetHeaderVal(HttpHeaderFields.AcceptEncoding);
			}
			return _AcceptEncoding;
		}
		set
		{
			this._AcceptEncoding = value;
			SetHeaderVal(HttpHeaderFields.AcceptEncoding, value);
		}
	}

	public string Tag
	{
		get { return GetHeaderVal(HttpHeaderFields.Tag); }
		set { SetHeaderVal(HttpHeaderFields.Tag, value); }
	}

	public string ForwardedFor => InitialRequest?.ForwardedFor ?? GetHeaderVal(HttpHeaderFields.ForwardedFor);

	public string RealIP => InitialRequest?.RealIP ?? GetHeaderVal(HttpHeaderFields.RealIP);

	public string Connection => GetHeaderVal(HttpHeaderFields.Connection);

	/// <summary>
	/// Returns the trimmed remainder of the first line that starts with key, compared
	/// case-insensitively; because this is a prefix match, the key's own ending decides whether
	/// headers with similar names can match.
	/// </summary>
	public string GetHeaderVal(string key)
	{
		foreach (var x in Header)
		{
			if (x.StartsWith(key, System.StringComparison.OrdinalIgnoreCase))
			{
				return x[key.Length..].Trim();
			}
		}
		return null;
	}

	public void SetHeaderVal(string key, string val)
	{
		// Stores key, a space and the value, replacing the first matching line in place or
		// appending one when none matches.
		string fullKeyValue = key + " " + val;
		int i = 0;
		while (i < Header.Count)
		{
			if (Header[i].StartsWith(key, System.StringComparison.OrdinalIgnoreCase))
			{
				Header[i] = fullKeyValue;
				return;
			}
			i++;
		}
		Header.Add(fullKeyValue);
	}

	public override void Read(Buffer buffer)
	{
		// Each step consumes what it can and returns false when it needs more input; Ready and any
		// other state end the loop, so calls after completion do nothing.
		while (true)
		{
			switch (_State)
			{
				case States.ReadHeader:
					if (!ReadHeader(buffer)) return;
					break;
				case States.ReadBinaryContent:
				case States.ReadTextContent:
					if (!ReadContent(buffer)) return;
					break;
				default:
					return;
			}
		}
	}

	private bool ReadContent(Buffer buffer)
	{
		// For text bodies that fit, Content is the incoming buffer itself, so nothing needs
		// copying.
		if (buffer != Content)
		{
			buffer.ReadBinary(Content);
		}
		if (Content.Length >= ContentLength)
		{
			if (_State == States.ReadTextContent)
			{
				// Makes ContentText read and cache the body text as soon as the whole body is
				// present.
				_ = ContentText;
			}
			this._State = States.Ready;
			return true;
		}
		return false;
	}

	[DebuggerHidden]
	public string ContentText
	{
		get
		{
			if (_ContentText == null)
			{
				// A zero length leaves the cache null, so later calls check again.
				int len = ContentLength;
				if (len != 0)
				{
					_ContentText = Content.ReadText(len);
				}
			}
			return _ContentText;
		}
	}

	public byte[] ContentBytes
	{
		get
		{
			if (this._ContentBytes == null)
			{
				if (this.Content == null)
				{
					// Shared empty array, not stored in the cache.
					return EmptyBytes;
				}
				else if (this.Content.Offset == 0 && this.Content.Length == this.Content.Bytes.Length)
				{
					// The data fills the whole backing array from offset 0, so that array is
					// returned as is and shared with Content.
					this._ContentBytes = this.Content.Bytes;
				}
				else
				{
					this._ContentBytes = this.Content.Content;
				}
			}
			return _ContentBytes;
		}
	}

	private bool ReadHeader(Buffer buffer)
	{
		// null means no complete line is buffered yet, so Read stops until more data arrives.
		string line = buffer.ReadLine();
		if (line == null)
		{
			return false;
		}
		if (line != string.Empty)
		{
			Header.Add(line);
			return true;
		}
		// Blank lines before any header line are skipped.
		if (Header.Count == 0)
		{
			return true;
		}

		// read empty line after header - body comes after it
		if (ContentLength == 0)
		{
			this._State = States.Ready;
			return true;
		}
		// content available
		var ctype = ContentType;
		// Form data and octet-stream bodies are kept as bytes in their own buffer, sized by
		// ChunkSize, or by ContentLength when ChunkSize is missing or not positive.
		if (ctype != null && (ctype.StartsWith(
			ContentTypeFormData, System.StringComparison.OrdinalIgnoreCase) ||
			ctype.StartsWith(ContentTypeBinary, System.StringComparison.OrdinalIgnoreCase)))
		{
			_State = States.ReadBinaryContent;
			int sp = this.ChunkSize;
			if (sp <= 0)
			{
				sp = this.ContentLength;
			}
			this.Content = new Buffer(sp);
		}
		else // else default to readContent mode
		{
			this._State = States.ReadTextContent;
			// Other bodies are read as text; the incoming buffer is reused when its capacity holds
			// the whole body, otherwise a buffer of ContentLength is allocated.
			if (ContentLength > buffer.Capacity)
			{
				this.Content = new Buffer(ContentLength);
			}
			else
			{
				this.Content = buffer;
			}
		}
		return true;
	}

	internal int CommandPartInt()
	{
		// The second dot-separated command part as an integer, 0 when absent or not numeric;
		// "/GetProduct.445/info" gives 445.
		if (!int.TryParse(CommandPart(1), out int val))
		{
			return 0;
		}

		return val;
	}

	const char HeaderLineParsSep = ' ';
	string _Hash = null;
	string _Path;
	string _RootPath;
	string _Parameters;

	void ParseHeaderCommand()
	{
		// Every field is first set to empty rather than null, so the lazy getters do not call this
		// again even when parsing fails or the header is still empty.
		this._FullRequestLine = string.Empty;
		this._Path = string.Empty;
		this._Hash = string.Empty;
		this._RootPath = string.Empty;
		this._Parameters = string.Empty;
		this._Method = string.Empty;

		if (Header.Count < 1) return;
		string headerLine = Header[0];
		int pos = headerLine.IndexOf(HeaderLineParsSep);
		if (pos < 0)
		{
			System.Diagnostics.Trace.WriteLine("cannot parse http header for " + headerLine);
			return;
		}
		_Method = headerLine[..pos].ToLower();
		pos++;
		int nextSep = headerLine.IndexOf(HeaderLineParsSep, pos);
		if (nextSep < 0)
		{
			nextSep = headerLine.Length;
		}
		// Takes the target between the first and second spaces: "GET /shop/~abc/item?id=3
		// HTTP/1.1" gives method "get" and "/shop/~abc/item?id=3".
		string hashPath = headerLine[pos..nextSep];
		this._FullRequestLine = hashPath;

		pos = hashPath.IndexOf(UrlQuerySeparator);
		if (pos >= 0)
		{
			// The text after the first '?' is stored and stripped: Parameters "id=3", leaving
			// "/shop/~abc/item".
			this._Parameters = hashPath[(pos + 1)..];
			HeaderAction = new(this._Parameters);
			hashPath = hashPath[..pos];
		}

		pos = hashPath.IndexOf(PathHashSeparator);
		HasHashSeparator = pos >= 0; // hash based url
		if (HasHashSeparator)
		{
			// With PathHashSeparator "/~" found at index 5, RootPath becomes "/shop/" and Hash
			// starts after the separator as "abc/item"; it is then split at its first slash into
			// Hash "abc" and Path "/item".
			this._RootPath = hashPath[..(++pos)];
			_Hash = hashPath[++pos..];

			pos = _Hash.IndexOf("/");
			if (pos >= 0)
			{
				this._Path = _Hash[pos..];
				_Hash = _Hash[..pos];
			}
			return;
		}

		// not using hashsep, a path is required
		pos = hashPath.LastIndexOf("/");
		// Without a hash separator the last segment is the path: "/a/b/c" gives RootPath "/a/b/"
		// and Path "/c", while "shop" gives "shop/" and "/".
		if (pos >= 0)
		{
			this._RootPath = hashPath[..(pos + 1)];
			this._Path = hashPath[pos..];
		}
		else
		{
			// in case just domain without last '/' 
			this._RootPath = hashPath + "/";
			this._Path = "/";
		}
	}

	public static string GetProtocol(bool secure)
	{
		return secure ? HttpsProtocolPrefix : HttpProtocolPrefix;
	}

	public string Hash
	{
		get
		{
			if (this._Hash == null)
				this.ParseHeaderCommand();
			return this._Hash;
		}
	}

	public string Path
	{
		get
		{
			if (this._Path == null)
				this.ParseHeaderCommand();
			return this._Path;
		}
	}

	public string RootPath
	{
		get
		{
			if (this._RootPath == null)
				this.ParseHeaderCommand();
			return this._RootPath;
		}
	}

	public string Parameters
	{
		get
		{
			if (this._Parameters == null)
				this.ParseHeaderCommand();
			return this._Parameters;
		}
	}

	static string _HashSeparator;

	public static string HashSeparator
	{
		get { return _HashSeparator; }
		set
		{
			// Only the first character is kept, and PathHashSeparator becomes that character
			// behind a slash; an empty value makes Substring throw.
			_HashSeparator = value.Substring(0, 1);
			PathHashSeparator = "/" + _HashSeparator;
		}
	}

	static HttpRequest()
	{
		// Default separator, so PathHashSeparator starts as "/~".
		HashSeparator = "~";
	}

	public static string PathHashSeparator { get; private set; }

	// parse path "/GetProduct/445/info" to Parts
	public const char CommandPartsSeparator = '.';

	string[] _CommandParts;

	string[] CommandParts
	{
		get
		{
			if (this._CommandParts == null)
			{
				// Uses only the first path segment, split on dots: Path "/GetProduct.445/info"
				// yields ["GetProduct", "445"].
				string cp = Path;
				if (cp.StartsWith("/")) // root /()
				{
					cp = cp[1..];
				}
				int index = cp.IndexOf("/");
				if (index >= 0)
				{
					cp = cp[..index];
				}
				this._CommandParts = cp.Split([CommandPartsSeparator]);
			}
			return _CommandParts;
		}
	}

	public string CommandName =>
		this.CommandParts[0].ToLower();

	List<HttpAction> _ContentActions;

	/// <summary>
	/// Parsed once from the body text and cached; an exact, case-sensitive match on the binary
	/// content type throws instead.
	/// </summary>
	public List<HttpAction> ContentActions => _ContentActions ??= ContentType == ContentTypeBinary ? throw new System.Exception("cannot parse binary content actions") : HttpAction.ParseList(ContentText);

	public string this[string paramName]
	{
		get
		{
			// Query-string values take priority; otherwise the first content action that has the
			// name supplies it, and reaching that point parses the body into ContentActions.
			string value = null;
			if (this._Parameters == null)
				this.ParseHeaderCommand();
			if (HeaderAction != null)
				value = HeaderAction[paramName];
			if (value == null && ContentActions != null)
			{
				foreach (var action in ContentActions)
				{
					value = action[paramName];
					if (value != null)
					{
						break;
					}
				}
			}
			return value;
		}
	}

	public string CommandPart(int index)
	{
		// null for an index beyond the last part.
		return index < this.CommandParts.Length ? this.CommandParts[index] : null;
	}

	/// <summary>
	/// RealHost, RootPath and the separator without a protocol, for example "host:81/shop/~".
	/// </summary>
	public string HostRootHashsepPath => RealHost + RootPathWithHashSeparator;

	// http://host:81/ROOTPATH~/TEXTLINK1
	// http:// host:81           /ROOTPATH ~   /TEXTLINK1

	// https just by /ROOTPATH~/TEXTLINK1 (the client defines secure modus)
	//           /ROOTPATH~/TEXTLINK1

	public bool SecureWithProxy => ForwardedProto == "https";

	public string HostRootUrl => GetProtocol(SecureWithProxy) + RealHost + RootPath;

	public string StaticRootUrl => RootPath == "/"
		? this.HostRootUrl
		: this.HostRootUrl + HashSeparator + "/";

	public string RootPathWithHashSeparator => RootPath + HashSeparator;

	public override string ToString()
	{
		var sb = new System.Text.StringBuilder();
		sb.Append(ALBELOR.Sys.Tools.NullEmpty(this.FullRequestLine));
		// Reads the field, not the property, so ToString never parses the body.
		var contentActions = _ContentActions;
		if (contentActions != null)
		{
			sb.Append('!');
			foreach (var ca in contentActions)
			{
				sb.Append(ca.ToString());
			}
		}
		return sb.ToString();
	}

	internal override IProtocolResponse ErrorResponse(string msg)
	{
		// The message is HTML-encoded into a minimal page whose title carries the current UTC
		// time.
		msg = "<html><title>internal error " + System.DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat) + "</title><body><pre>" + WebUtility.HtmlEncode(msg) + "</pre></body></html>";
		var response = new HttpResponse(msg, HttpCompressionModes.None);
		// Exact, case-sensitive match on the Connection header value.
		if (Connection == "close")
		{
			response.CloseSocket = true;
		}
		return response;
	}

	public string FileName
	{
		// The text after the last slash of Path, which is empty when Path ends with a slash.
		get { var p = this.Path; return p[(p.LastIndexOf("/") + 1)..]; }
	}

	static readonly ALBELOR.Sys.Cache<string, System.Globalization.CultureInfo> AcceptLanguageCache =
		new(GetCultureFromAcceptLanguageInternal);

	static System.Globalization.CultureInfo GetCultureFromAcceptLanguageInternal(string acceptLanguage)
	{
		// Uses only the first language tag without its quality value: "de-DE,en;q=0.8" gives
		// de-DE; any failure falls back to en-us.
		try
		{
			// split ("de,en"), and then policy (";q=x.x")
			return System.Globalization.CultureInfo.CreateSpecificCulture((acceptLanguage ?? "en-us") // default en-us
				.Split([','])[0].Split([';'])[0]);
		}
		catch (System.Exception x)
		{
			System.Diagnostics.Trace.WriteLine("error getting culture for " + acceptLanguage + ": " + x.Message);
		}
		return System.Globalization.CultureInfo.CreateSpecificCulture("en-us");
	}

	public static System.Globalization.CultureInfo GetCultureFromAcceptLanguage(string acceptLanguage)
	{
		// Results are cached per header string; a null or empty value returns null rather than the
		// en-us default.
		return string.IsNullOrEmpty(acceptLanguage) ? null : AcceptLanguageCache[acceptLanguage];
	}

	public System.Globalization.CultureInfo GetCultureFromAcceptLanguage()
	{
		return GetCultureFromAcceptLanguage(this.AcceptLanguage);
	}

	public void AddCultureInfo()
	{
		// Appends a new line without replacing one already present.
		Header.Add("Accept-Language: " + System.Threading.Thread.CurrentThread.CurrentUICulture.ToString());
	}

	public static int
	MinCompressionSize = -1;

	public HttpCompressionModes AcceptCompression
	{
		get
		{
			// A negative MinCompressionSize turns negotiation off; otherwise gzip is preferred
			// over deflate, both found by a case-sensitive search in Accept-Encoding.
			if (MinCompressionSize >= 0)
			{
				string acceptEncoding = AcceptEncoding;
				if (acceptEncoding != null)
				{
					if (acceptEncoding.Contains("gzip"))
					{
						return HttpCompressionModes.Gzip;
					}
					else if (acceptEncoding.Contains("deflate"))
					{
						return HttpCompressionModes.Deflate;
					}
				}
			}
			return HttpCompressionModes.None;
		}
	}

	public string IfNoneMatch
	{
		get
		{
			string etag = GetHeaderVal(HttpHeaderFields.IfNoneMatch);
			if (etag != null)
			{
				etag = etag.Trim();
				int len = etag.Length;
				// A leading quote causes the first and the last character to be dropped, so "abc"
				// in quotes gives abc.
				if (len > 0 && etag[0] == '"')
				{
					etag = etag[1..(--len)];
				}
			}
			return etag;
		}
	}

	internal string GetCookie(string name)
	{
		string cookies = GetHeaderVal(HttpHeaderFields.Cookie);
		if (cookies == null)
		{
			return null;
		}
		string[] cookieParts = cookies.Split(';');
		// Cookie names match case-sensitively on "name=", and the first match wins: for "a=1; b=2"
		// and name "b" the result is "2".
		string nameEq = name + "=";
		foreach (string cookie in cookieParts)
		{
			string ck = cookie.Trim();
			if (ck.StartsWith(nameEq))
			{
				return ck[nameEq.Length..];
			}
		}
		return null;
	}

	public string SecWebSocketKey => GetHeaderVal(HttpHeaderFields.SecWebSocketKey);
	public string SecWebSocketProtocol => GetHeaderVal(HttpHeaderFields.SecWebSocketProcotol);
	/// <summary>
	/// Any Sec-WebSocket-Key header marks the request as a WebSocket upgrade.
	/// </summary>
	public bool IsWebSocketRequest => this.SecWebSocketKey != null;
}
