/*
 * Builds Google Maps link and search strings from address parts and shared settings, and signs
 * request URLs with an HMAC. The GetQueryString overloads trim, join and URL-encode address fields
 * into one query value. GetLinkString and GetDirectionLinkString then append that value after
 * parameters for form, language, map type, encodings and output format. Those parameters come from
 * process-wide static settings unless the caller passes its own, and invalid or null arguments
 * fall back to the statics. GetResponseString fetches a URL as text, and UrlSigner appends an
 * HMAC-SHA1 signature computed over a URL's path and query.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ALBELOR.Net.GoogleAPI
{
	/// <summary>
	/// Summary description for Query.
	/// </summary>
	public class Query
	{
		private const string MAPSITE = "http://maps.google.de/maps?";

		/// <summary>
		/// These statics are shared by every caller in the process, so a setter changes the
		/// defaults used by all later parameterless GetLinkString and GetDirectionLinkString calls.
		/// </summary>
		private static QueryForms _QueryForm     = QueryForms.SingleInput;
		private static Encoding _Encoding        = Encoding.UTF8;
		private static CultureInfo _Language     = CultureInfo.CurrentCulture;
		private static OutputFormats _OutputFormat  = OutputFormats.Blank;
		private static MapTypes _MapType         = MapTypes.Map;

        public static QueryForms QueryForm
		{
			get	
			{
				// An enum variable can hold any integer cast to it, e.g. (QueryForms)99, so the
				// getter resets such a value to SingleInput and stores the repair.
				if (! Enum.IsDefined(typeof(QueryForms), _QueryForm))
					_QueryForm = QueryForms.SingleInput;
				return _QueryForm;
			}
			set	
			{
				_QueryForm = value;
			}
		}
		
		public static Encoding Encoding
		{
			get	
			{
				// Setting Encoding to null is allowed; the next read restores UTF-8, so a reader
				// of this property never gets null.
				if (_Encoding == null)
					_Encoding = Encoding.UTF8;
				return _Encoding;
			}
			set	
			{
				_Encoding = value;
			}
		}

        public static CultureInfo Language
		{
			get	
			{
				// A null Language falls back to the culture that is current at the time of this
				// read, not the one captured when the type was initialized.
				if (_Language == null)
					_Language = CultureInfo.CurrentCulture;
				return _Language;
			}
			set	
			{
				_Language = value;
			}
		}

        public static OutputFormats OutputFormat
		{
			get	
			{
				// Undefined values cast into the enum are reset to Blank here, as in QueryForm.
				if (! Enum.IsDefined(typeof(OutputFormats), _OutputFormat))
					_OutputFormat = OutputFormats.Blank;
				return _OutputFormat;
			}
			set	
			{
				_OutputFormat = value;
			}
		}
		
		public static MapTypes MapType
		{
			get	
			{
				// Same repair as QueryForm: an undefined cast value becomes Map.
				if (! Enum.IsDefined(typeof(MapTypes), _MapType))
					_MapType = MapTypes.Map;
				return _MapType;
			}
			set	
			{
				_MapType = value;
			}
		}

		/// <summary>
		/// UrlEncode writes spaces as '+'; "Bad Tölz" gives "Bad+T%C3%B6lz". Null or empty input
		/// comes back unchanged.
		/// </summary>
		public static string GetQueryString(string ort)
		{
			// Only the null or empty check comes before Trim, so a whitespace-only string is
			// trimmed to empty and then encoded.
			if (string.IsNullOrEmpty(ort))
				return ort;
			else
                return WebUtility.UrlEncode(ort.Trim());
		}

		/// <summary>
		/// Joins postcode and town with a space, e.g. "80331", "München" gives "80331 München"
		/// before encoding; with no town a trailing space stays.
		/// </summary>
		public static string GetQueryString(string plz, string ort)
		{
			StringBuilder query = new StringBuilder();
			// Each part is skipped when null or empty, so with only a town the result is just the
			// encoded town, without a leading space.
			if (! string.IsNullOrEmpty(plz)) 
			{
				query.Append(plz.Trim());
                query.Append(" ");
			}
			if (! string.IsNullOrEmpty(ort))
                query.Append(ort.Trim());
            return WebUtility.UrlEncode(query.ToString());
		}

		/// <summary>
		/// The comma is always appended, so an empty street still gives a leading ",", e.g.
		/// ",80331 München" before encoding.
		/// </summary>
		public static string GetQueryString(string strasse, string plz, string ort)
		{
			StringBuilder query = new StringBuilder();
			if (! string.IsNullOrEmpty(strasse)) 
			{
				query.Append(strasse.Trim());
			}
            query.Append(",");
            if (!string.IsNullOrEmpty(plz))
            {
                query.Append(plz.Trim());
                query.Append(" ");
            }
            if (!string.IsNullOrEmpty(ort))
                query.Append(ort.Trim());
            return WebUtility.UrlEncode(query.ToString());
		}

		/// <summary>
		/// Street and house number are joined by a space, and the comma before postcode and town is
		/// always present.
		/// </summary>
		public static string GetQueryString(string strasse, string hausnr, string plz, string ort)
		{
			StringBuilder query = new StringBuilder();
            if (!string.IsNullOrEmpty(strasse))
            {
                query.Append(strasse.Trim());
                query.Append(" ");
            }
            if (!string.IsNullOrEmpty(hausnr))
            {
                query.Append(hausnr.Trim());
            }
            // As in the three-part overload, the separator comma is written even with no street or
            // number, e.g. street "Marienplatz", number "1" and no postcode or town give
            // "Marienplatz 1," before encoding.
            query.Append(",");
            if (!string.IsNullOrEmpty(plz))
            {
                query.Append(plz.Trim());
                query.Append(" ");
            }
            if (! string.IsNullOrEmpty(ort)) 
                query.Append(ort.Trim());
            return WebUtility.UrlEncode(query.ToString());
		}

		/// <summary>
		/// Gives "street nr,plz town,country"; both commas are written even when the parts around
		/// them are empty.
		/// </summary>
		public static string GetQueryString(string strasse, string hausnr, string plz, string ort, string land)
		{
			StringBuilder query = new StringBuilder();
            if (!string.IsNullOrEmpty(strasse))
            {
                query.Append(strasse.Trim());
                query.Append(" ");
            }
            if (!string.IsNullOrEmpty(hausnr))
            {
                query.Append(hausnr.Trim());
            }
            query.Append(",");
            if (!string.IsNullOrEmpty(plz))
            {
                query.Append(plz.Trim());
                query.Append(" ");
            }
            if (!string.IsNullOrEmpty(ort))
                query.Append(ort.Trim());
            // The second comma sets off the country, so with only a country given the raw text is
            // ",,Germany".
            query.Append(",");
            if (!string.IsNullOrEmpty(land))
                query.Append(land.Trim());
            return WebUtility.UrlEncode(query.ToString());
		}

		public static string GetLinkString(string query)
		{
			// Takes every setting from the current static properties; only the query comes from
			// the caller.
			return GetLinkString(QueryForm, Language, Encoding, MapType, OutputFormat, query);
		}

		public static string GetLinkString(QueryForms queryform, CultureInfo language, Encoding encoding, MapTypes maptype, OutputFormats outputformat, string query)
		{
			// Each invalid or null argument is replaced by the matching static property, whose
			// getter itself repairs bad values, so the switches below see a defined enum value and
			// language and encoding are non-null.
			if (! Enum.IsDefined(typeof(QueryForms), queryform))
				queryform = QueryForm;
			if (language == null)
				language = Language;
			if (encoding == null)
				encoding = Encoding;
			if (! Enum.IsDefined(typeof(MapTypes), maptype))
				maptype = MapType;
			if (! Enum.IsDefined(typeof(OutputFormats), outputformat))
				outputformat = OutputFormat;

			StringBuilder result = new StringBuilder(MAPSITE);
			switch(queryform) 
			{
				case QueryForms.SingleInput:
					result.Append("&f=q");
					break;
				case QueryForms.Direction:
					result.Append("&f=d");
					break;
				case QueryForms.Local:
					result.Append("&f=l");
					break;
			}
			result.Append("&hl=");
			// Only the two-letter code is sent, so e.g. de-DE and de-AT both give hl=de.
			result.Append(language.TwoLetterISOLanguageName);

			switch(maptype) 
			{
				case MapTypes.Map:
					result.Append("&t=m");
					break;
				case MapTypes.Satellite:
					result.Append("&t=k");
					break;
				case MapTypes.Hybrid:
					result.Append("&t=h");
					break;
				case MapTypes.Terrain:
					result.Append("&t=p");
					break;
			}

			result.Append("&ie=");
			// The same WebName, e.g. utf-8 for UTF-8, is written for both the input and the output
			// encoding.
			result.Append(encoding.WebName);
			result.Append("&oe=");
			result.Append(encoding.WebName);

			// Blank adds no output parameter at all.
			switch(outputformat)
			{
				case OutputFormats.Blank:
					break;
				case OutputFormats.Html:
					result.Append("&output=html");
					break;
				case OutputFormats.JavaScript:
					result.Append("&output=js");
					break;
				case OutputFormats.Kml:
					result.Append("&output=kml");
					break;
				case OutputFormats.Nl:
					result.Append("&output=nl");
					break;
				case OutputFormats.Embed:
					result.Append("&output=embed");
					break;
				case OutputFormats.DragDir:
					result.Append("&output=dragdir");
					break;
				case OutputFormats.GeoRSS:
					result.Append("&output=georss");
					break;
			}

			result.Append("&q=");
			// The query is appended as given, without encoding, so it should come from a
			// GetQueryString overload; otherwise a raw space or ampersand ends up unescaped in the
			// link.
			result.Append(query);
			result.Append("&");
			return result.ToString();
		}

		public static string GetDirectionLinkString(string start, string ziel)
		{
			return GetDirectionLinkString(Language, Encoding, MapType, OutputFormat, start, ziel);
		}

		public static string GetDirectionLinkString(CultureInfo language, Encoding encoding, MapTypes maptype, OutputFormats outputformat, string start, string ziel)
		{
			if (language == null)
				language = Language;
			if (encoding == null)
				encoding = Encoding;
			if (! Enum.IsDefined(typeof(MapTypes), maptype))
				maptype = MapType;
			if (! Enum.IsDefined(typeof(OutputFormats), outputformat))
				outputformat = OutputFormat;

			StringBuilder result = new StringBuilder(MAPSITE);
			// The form is fixed to directions here, which is why this method takes no QueryForms
			// argument.
			result.Append("&f=d");
			result.Append("&hl=");
			result.Append(language.TwoLetterISOLanguageName);
			
			switch(maptype) 
			{
				case MapTypes.Map:
					result.Append("&t=m");
					break;
				case MapTypes.Satellite:
					result.Append("&t=k");
					break;
				case MapTypes.Hybrid:
					result.Append("&t=h");
					break;
				case MapTypes.Terrain:
					result.Append("&t=p");
					break;
			}

			result.Append("&ie=");
			result.Append(encoding.WebName);
			result.Append("&oe=");
			result.Append(encoding.WebName);
			
			switch(outputformat)
			{
				case OutputFormats.Blank:
					break;
				case OutputFormats.Html:
					result.Append("&output=html");
					break;
				case OutputFormats.JavaScript:
					result.Append("&output=js");
					break;
				case OutputFormats.Kml:
					result.Append("&output=kml");
					break;
				case OutputFormats.Nl:
					result.Append("&output=nl");
					break;
				case OutputFormats.Embed:
					result.Append("&output=embed");
					break;
				case OutputFormats.DragDir:
					result.Append("&output=dragdir");
					break;
				case OutputFormats.GeoRSS:
					result.Append("&output=georss");
					break;
			}

			// Start and destination are appended unencoded, like the query in GetLinkString, so
			// callers should pass GetQueryString results.
			result.Append("&saddr=");
			result.Append(start);
			result.Append("&daddr=");
			result.Append(ziel);
			result.Append("&");
			return result.ToString();
		}

		private static string GetResponseString(string url)
		{
			// Decodes the response body with the static Encoding setting.
			return GetResponseString(url, Encoding);
		}

		private static string GetResponseString(string url, Encoding encoding)
		{
			return GetResponseString(url, encoding, null, null);
		}

		private static string GetResponseString(string url, Encoding encoding, string username, string password)
		{
			WebRequest req = WebRequest.Create(url);
			// Credentials are attached only when both username and password are non-null; with
			// either missing the request goes out without them.
			if (username != null && password != null) 
			{
				NetworkCredential credentials = new NetworkCredential(username, password);
				req.PreAuthenticate = true;
				req.Credentials = credentials;
			}
			// GetResponse throws on network or HTTP errors, and nothing here catches them, so they
			// reach the caller.
			WebResponse res = req.GetResponse();
			if (encoding == null)
				encoding = Encoding;
			// A null encoding falls back to the static Encoding, whose getter never returns null.
			StreamReader sr = new StreamReader(res.GetResponseStream(), encoding);
			string response = sr.ReadToEnd();
			sr.Close();
			return response;
		}
	}

	/// <summary>
	/// Summary description for UrlSigner.
	/// </summary>
	public class UrlSigner
	{
		/// <summary>
		/// Sign Url requests with a URL-signing secret.
		/// </summary>
		/// <param name="url">Url to sign</param>
		/// <param name="privateKey">passphrase to use</param>
		public static string Sign(string url, string privateKey)
		{
			var encoding = new ASCIIEncoding();

			// converting key to bytes will throw an exception, need to replace '-' and '_' characters first.
			string usablePrivateKey = privateKey.Replace("-", "+").Replace("_", "/");
			// The key is URL-safe Base64, so the replacements above turn e.g. "ab-_" into "ab+/"
			// for the standard decoder.
			byte[] privateKeyBytes = Convert.FromBase64String(usablePrivateKey);

			var uri = new Uri(url);
			// Only the path and query are hashed, not scheme or host; ASCIIEncoding turns any
			// non-ASCII character into '?', so the URL should already be percent-encoded.
			byte[] encodedPathAndQueryBytes = encoding.GetBytes(uri.LocalPath + uri.Query);

			// compute the hash
			var algorithm = new HMACSHA1(privateKeyBytes);
			// HMAC-SHA1 gives 20 bytes, which Base64 turns into 28 characters ending in one '='.
			byte[] hash = algorithm.ComputeHash(encodedPathAndQueryBytes);

			// convert the bytes to string and make url-safe by replacing '+' and '/' characters
			string signature = Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");

			// Add the signature to the existing URI.
			return uri.Scheme + "://" + uri.Host + uri.LocalPath + uri.Query + "&signature=" + signature;
		}
	}
}
