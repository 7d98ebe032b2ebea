using System;
using System.IO;
using System.Text;
using System.Net;
using ALBELOR.Sys;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace ALBELOR.Net.GoogleAPI.Translate
{
	/// <summary>
	/// Summary description for Request.
	/// </summary>
	public class Request
	{
		private const string URL = @"https://ajax.googleapis.com/ajax/services/language/translate?v=1.0";

		/// <summary>
		/// The service address the query is appended to; defaults to the real one.
		/// </summary>
		public static string BaseURL = URL;


		private string _Query                     = null;
		private Languages _SourceLanguage         = Languages.GERMAN;
		private Languages _TargetLanguage         = Languages.ENGLISH;
		private string _LastResponseCallURL       = null;
		private Response _Response                = null;

		public string Query
		{
			get 
			{
				return _Query;
			}
			set 
			{
				_Query = value;
			}
		}

		public Languages SourceLanguage
		{
			get 
			{
				return _SourceLanguage;
			}
			set 
			{
				_SourceLanguage = value;
			}
		}

		public Languages TargetLanguage
		{
			get 
			{
				return _TargetLanguage;
			}
			set 
			{
				_TargetLanguage = value;
			}
		}

		/// <summary>
		/// Returns null when Query is empty or either language is null; otherwise the base URL
		/// already holds "?v=1.0", so every part here starts with '&amp;'.
		/// </summary>
		public string FullURL
		{
			get 
			{
				StringBuilder sb = new StringBuilder();
				if (string.IsNullOrEmpty(Query)
					|| SourceLanguage == null || TargetLanguage == null)
					return null;

				sb.Append(@"&q=");
				// Only the query text is trimmed and encoded; the language codes go in as they
				// are.
				sb.Append(WebUtility.UrlEncode(Query.Trim()));

				sb.Append(@"&langpair=");
				sb.Append(SourceLanguage.Code);
				// langpair takes the form "source|target", e.g. "de|en".
				sb.Append(@"|");
				sb.Append(TargetLanguage.Code);

				sb.Append(@"&format=text");

				if (sb.Length > 0)
					return BaseURL + sb.ToString();
				else
					return null;
			}
		}

		/// <summary>
		/// Calls the service again only when FullURL has changed; a failed call is cached as null
		/// until the URL changes.
		/// </summary>
		public Response Response
		{
			get 
			{
				string url = this.FullURL;
				if (url != _LastResponseCallURL)
				{
					_Response = CallResponse(url);
					_LastResponseCallURL = url;
				}

				return _Response;
			}
		}

		/// <summary>
		/// Call the Google Translate API over a url-string with a timeout of five seconds.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static Response CallResponse(string url)
		{
			// Default timeout is five seconds.
			return CallResponse(url, 5);
		}

		/// <summary>
		/// Call the Google Translate API over a url-string with the given timeout in seconds.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="timeout">Timeout in Seconds.</param>
		/// <returns></returns>
		public static Response CallResponse(string url, int timeout)
		{
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest) HttpWebRequest.Create(url);
				// Timeout is set in milliseconds, e.g. 5 becomes 5000.
				httpWebRequest.Timeout = timeout * 1000;
				HttpWebResponse httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse();

				StreamReader streamReader = 
					new StreamReader(httpWebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
				string textResponse = streamReader.ReadToEnd();
				streamReader.Close();
				try
				{
					// Wrapping the reply under "json" gives the XML a single root, which
					// Response.LoadXml requires. If conversion fails the raw text is kept and
					// LoadXml then rejects it.
					var xnode = JsonConvert.DeserializeXNode("{\"json\":" + textResponse + "}");
                    textResponse = xnode.ToString();
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine(ex);
				}

				Response reply = new Response();
				if (!reply.LoadXml(textResponse)) return null;
				return reply;
			}
			catch(Exception ex) 
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				// Any network or parse error gives null instead of an exception.
				return null;
			}
		}
	}
}
