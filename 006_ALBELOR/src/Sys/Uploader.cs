using System;
using System.Net;
using System.IO;
using System.Collections.Specialized;
using System.Collections;

namespace ALBELOR.Sys
{
	/// <summary>
	/// Uploads one file asynchronously with WebClient and reports progress through the Done and
	/// Progress events.
	/// </summary>
	public class Uploader
	{
		private WebClient _Webclient;
		private Uri _Uri;
		private string _Path;
		private int _Percentage;

		private bool _DeleteOnDone;

		public System.EventHandler Done;
		public System.EventHandler Progress;

		public int Percentage
		{
			get{return _Percentage;}
		}

		public Uploader( string address , string path , bool deleteondone )
		{
			_Webclient = new WebClient();

			_Webclient.UploadProgressChanged += new UploadProgressChangedEventHandler(webclient_UploadProgressChanged);
			_Webclient.UploadFileCompleted += new UploadFileCompletedEventHandler(webclient_UploadFileCompleted);

			_Uri = new Uri(address);
			_Path = path;
			_DeleteOnDone = deleteondone;
		}

		private void webclient_UploadFileCompleted( object sender , UploadFileCompletedEventArgs e )
		{
			// Errors and cancellation are reported through Done with the completion arguments;
			// the file is kept in both cases.
			if ( e.Cancelled || e.Error != null )
			{
				if ( Done != null )
					Done( this , e );

				return;
			}
			// Done is raised and the file deleted only after a completed upload.
			_Percentage = 100;

			if ( Done != null )
				Done( this , null );

			if ( _DeleteOnDone )
				System.IO.File.Delete( _Path );
		}

		public void webclient_UploadProgressChanged( object sender , UploadProgressChangedEventArgs e )
		{
			// Progress events can arrive after the completion, on another thread; a finished upload
			// stays at 100.
			if ( _Percentage == 100 )
				return;
			_Percentage = e.ProgressPercentage;
			if ( Progress != null )
				Progress( this , null );
		}

		internal void Run()
		{
			// Returns immediately; completion arrives through webclient_UploadFileCompleted.
			_Webclient.UploadFileAsync( _Uri , null ,_Path );
		}

		internal void Cancel()
		{
			_Webclient.CancelAsync();
		}

		public override string ToString()
		{
			string name = System.IO.Path.GetFileNameWithoutExtension( _Path );

			return name + " " + _Percentage + "%";
		}
	}

	/// <summary>
	/// A container for a set of files and/or other data that is uploaded in a HTTP POST.
	/// </summary>
	public sealed class HttpUpload
	{
		// No instatiation.
		private HttpUpload() {}

		/// <summary>
		/// Posts the specified file to a web location.
		/// </summary>
		/// <param name="pathname">The path of the file to upload.</param>
		/// <param name="uri">The location to upload the file to.</param>
		/// <param name="fieldName">The form field to use for the file - may be null/empty.</param>
		/// <param name="cookies">A CookieContainer to be used in the requests - may be null.</param>
		/// <param name="credentials">Network credentials for the request - may be null.</param>
		/// <returns>The response.</returns>
		private static HttpWebResponse UploadFile(string pathname, Uri uri, string fieldName, CookieContainer cookies, ICredentials credentials)
		{
			return Upload(uri, cookies, credentials, new UploadSpec(pathname, fieldName));
		}

		/// <summary>
		/// Posts a byte array as if it were a file to be uploaded.
		/// </summary>
		/// <param name="uri">The location to upload the file to.</param>
		/// <param name="data">The byte array to be uploaded.</param>
		/// <param name="fileName">The filename the data is being uploaded as.</param>
		/// <param name="fieldName">The form field to use for the file.</param>
		/// <param name="cookies">A CookieContainer to be used in the requests - may be null.</param>
		/// <param name="credentials">Network credentials for the request - may be null.</param>
		/// <returns>The response.</returns>
		public static HttpWebResponse UploadByteArray(byte[] data, string fileName, Uri uri, string fieldName, CookieContainer cookies, ICredentials credentials)
		{
			return Upload(uri, cookies, credentials, new UploadSpec(data, fileName, fieldName));
		}

		/// <summary>
		/// Posts a group of files to the specified location.
		/// </summary>
		/// <param name="uri">The location to upload the data to.</param>
		/// <param name="cookies">A CookieContainer to be used in the requests - may be null.</param>
		/// <param name="credentials">Network credentials for the request - may be null.</param>
		/// <param name="objects">One or more UploadSpec objects, each representing a file or other data to be uploaded.</param>
		/// <returns>The response.</returns>
		public static HttpWebResponse Upload(Uri uri, CookieContainer cookies, ICredentials credentials, params UploadSpec[] objects)
		{
			return Upload(uri, null, cookies, credentials, objects);
		}

		/// <summary>
		/// Post a number of form variables and files to the specified URI (with optional credentials) using HTTP POST.
		/// </summary>
		/// <param name="uri">The location to upload the file to.</param>
		/// <param name="formFields">A collection of form fields and their values.</param>
		/// <param name="objects">One or more UploadSpec objects, each representing a file or other data to be uploaded.</param>
		/// <returns>The response.</returns>
		public static HttpWebResponse Upload(Uri uri, StringDictionary formFields, CookieContainer cookies, ICredentials credentials, params UploadSpec[] objects)
		{
			HttpWebRequest hwr = WebRequest.Create(uri) as HttpWebRequest;
			if (cookies != null)
				hwr.CookieContainer = cookies;
			if (credentials != null)
				hwr.Credentials = credentials;

			// A GUID without dashes cannot plausibly occur in the payload, so it serves as the
			// multipart boundary.
			string 
				boundary = Guid.NewGuid().ToString().Replace("-", "");

			hwr.ContentType = "multipart/form-data; boundary=" + boundary;
			hwr.Method = "POST";


			MemoryStream 
				ms = new MemoryStream();

			string HttpNewline = "\r\n";

			// StreamWriter uses UTF-8 without a byte order mark here, so headers contain no
			// preamble.
			StreamWriter sw = new StreamWriter(ms);

			if ( formFields != null )
			{
				foreach ( DictionaryEntry var in formFields )
				{
					sw.Write("--" + boundary + HttpNewline);
					sw.Write("Content-Disposition: form-data; name=\"{0}\"{1}{1}{2}{1}", var.Key, HttpNewline, var.Value);
				}
			}

			foreach (UploadSpec os in objects)
			{
				sw.Write("--" + boundary + HttpNewline);
				sw.Write("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", os.FieldName, os.FileName, HttpNewline);
				sw.Write("Content-Type: application/octet-stream" + HttpNewline + HttpNewline);
				// Flush before writing raw bytes to ms, otherwise buffered header text would land
				// after the file contents.
				sw.Flush();
				ms.Write(os.Contents, 0, os.Contents.Length);
				sw.Write(HttpNewline);
			}

			// The closing boundary carries two trailing dashes, marking the end of the multipart
			// body.
			sw.Write("--{0}--{1}", boundary, HttpNewline);
			sw.Flush();

			// The whole body is built in memory first so ContentLength is known before sending;
			// large files are held fully in RAM.
			hwr.ContentLength = ms.Length;

			using ( System.IO.Stream requestStream = hwr.GetRequestStream() )
			{
				ms.WriteTo(requestStream);
			}

			ms.Close();

			return hwr.GetResponse() as HttpWebResponse;
		}
	}

	/// <summary>
	/// Defines the data required to upload a file or data in a POST.
	/// </summary>
	public struct UploadSpec
	{
		byte[] contents;
		string fileName;
		string fieldName;

		/// <summary>
		/// Byte array that is uploaded as-is.
		/// </summary>
		public byte[] Contents { get { return contents; } set { contents = value; } }
		
		/// <summary>
		/// The filename for the file or data being uploaded.
		/// </summary>
		public string FileName { get { return fileName; } set { fileName = value; } }
		
		/// <summary>
		/// The form field the data is uploaded to.
		/// </summary>
		public string FieldName { get { return fieldName; } set { fieldName = value; } }

		/// <summary>
		/// Initializes an UploadSpec specifying all values.
		/// </summary>
		/// <param name="contents">The file contents to upload.</param>
		/// <param name="fileName">The file name for the data to upload.</param>
		/// <param name="fieldName">The form field name for the upload.</param>
		public UploadSpec(byte[] contents, string fileName, string fieldName)
		{
			this.contents = contents;
			this.fileName = fileName;
			this.fieldName = fieldName;
		}

		/// <summary>
		/// Initialize an UploadSpec from a file path and form field.
		/// </summary>
		/// <param name="pathname">The path to the file to be uploaded.</param>
		/// <param name="fieldName">The form field name to upload as.</param>
		public UploadSpec(string pathname, string fieldName)
		{
			// Read may return fewer bytes than asked; this code reads once and assumes the whole
			// file arrives.
			using (System.IO.FileStream fs = new System.IO.FileStream(pathname, FileMode.Open))
			{
				byte[] bytes = new byte[fs.Length];
				fs.Read(bytes, 0, bytes.Length);
				contents = bytes;
			}
			// Only the file name, not the local path, is sent in the filename field.
			fileName= System.IO.Path.GetFileName(pathname);
			this.fieldName= fieldName;
		}
	}
}
