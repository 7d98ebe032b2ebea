/*
 * Declares enums for HTTP client kinds and compression modes, plus interfaces for MIME content and
 * protocol responses that expose their bytes or write themselves to a stream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;

namespace ALBELOR.Net
{
	public enum HttpClientTypes
	{
		None,
		Firefox,
		IE6,
		IE7,
		Flash,
		Other
	}

	public enum HttpCompressionModes
	{
		None,
		Gzip,
        Deflate
	}

	public interface IMimeContent{
        string MimeType { get; }
		byte[] Bytes{get;}
		DateTime Expires{get;}		
		string SaveAsName{get;}
		bool ShowInBrowser{get;}
		bool SetContentDisposition{get;}
	}

	/// <summary>
	/// Extends IMimeContent, so implementers must supply every IMimeContent member as well as the
	/// stream.
	/// </summary>
	public interface IMimeStreamContent : IMimeContent{
		System.IO.Stream Stream{get;}
		void StreamTo(Stream stream);
	}

	public interface IProtocolResponse
	{
		byte[] Result{get;}
		long StreamLength{get;}
		bool CloseSocket{get;}
		void StreamTo(System.IO.Stream outputStream);
	}
}
