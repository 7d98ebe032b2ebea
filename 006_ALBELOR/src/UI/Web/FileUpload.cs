using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ALBELOR.UI.Web
{
	/// <summary>
	/// One file sent to a session's "upload" command: while the request's content arrives, Total
	/// (its size) and Transferred tell the progress; Parse then reads the content, a
	/// multipart/form-data body as a browser's form or FormData sends it, into the file's name
	/// and bytes (the first part that carries a file; a body that is no multipart body is taken
	/// as the file's bytes).
	/// </summary>
	public class FileUpload
	{
		public long Total;
		public long Transferred;
		public string FileName;
		public byte[] Data;

		public void Parse(ALBELOR.Net.Buffer content)
		{
			Parse(content?.Content ?? Array.Empty<byte>());
		}

		void Parse(byte[] body)
		{
			Data = body;
			// a multipart body starts with "--" and the boundary, up to the line end
			var boundaryEnd = IndexOf(body, Crlf, 0);
			if (body.Length < 4 || body[0] != '-' || body[1] != '-' || boundaryEnd < 0)
				return;
			Data = null;
			var delimiter = Encoding.ASCII.GetBytes("\r\n" + Encoding.ASCII.GetString(body, 0, boundaryEnd));
			var partStart = boundaryEnd + 2;
			while (partStart < body.Length)
			{
				var headerEnd = IndexOf(body, HeaderEnd, partStart);
				if (headerEnd < 0)
					return;
				var headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
				var dataStart = headerEnd + HeaderEnd.Length;
				var dataEnd = IndexOf(body, delimiter, dataStart);
				if (dataEnd < 0)
					dataEnd = body.Length;
				var fileName = Regex.Match(headers, "filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);
				if (fileName.Success)
				{
					FileName = fileName.Groups[1].Value.Replace("%22", "\"");
					Data = new byte[dataEnd - dataStart];
					Array.Copy(body, dataStart, Data, 0, Data.Length);
					return;
				}
				// the next part starts after the delimiter and its line end
				partStart = dataEnd + delimiter.Length + 2;
			}
		}

		static readonly byte[] Crlf = { 13, 10 };
		static readonly byte[] HeaderEnd = { 13, 10, 13, 10 };

		static int IndexOf(byte[] bytes, byte[] search, int start)
		{
			for (var i = start; i <= bytes.Length - search.Length; i++)
			{
				var j = 0;
				while (j < search.Length && bytes[i + j] == search[j])
					j++;
				if (j == search.Length)
					return i;
			}
			return -1;
		}
	}
}
