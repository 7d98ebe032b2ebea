using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ALBELOR.Sys;
#nullable enable
namespace ALBELOR.Messaging;

public class HttpMessageClient : IDisposable
{
	private ISerializer Serializer;
	private string ServerURL;
	private string BearerToken;
	private Action<Message> Handler;
	bool disposedValue;
	bool Running = true;
    bool DebugRequest = true;
    static int TimeOut = 60000;
	object Lock = new object();
	public TimeSpan RetryInterval = TimeSpan.FromSeconds( 10);

	public HttpMessageClient(string serverUrl, Action<Message> handler, ISerializer serializer, string bearerToken)
	{
		ServerURL = serverUrl;
		Handler = handler;
		Serializer = serializer;
		BearerToken = bearerToken;
		if (handler != null) StartReceive();
	}

	void StartReceive()
	{
		// will exit, if disposed
		Tools.StartBackgroundThread( "ReceiveLoop", ReceiveLoop);
	}

	public HttpWebRequest CreateWebRequest(string url)
	{
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create( url);
		if (DebugRequest) Trace.WriteLine( "client request to " + url);
		request.Timeout = TimeOut;
		request.ContentType = HttpMessageServer.JsonMimeType;
		if (BearerToken != null)
		{
			request.PreAuthenticate = true;
			request.Headers.Add( "Authorization", "Bearer " + BearerToken);
		}
		return request;
	}

	void ReceiveLoop()
	{
		var ack = "";
		var lastErr = default(string);
		while (Running)
		{
			try
			{
				// read message from remote
				var req = CreateWebRequest( ServerURL + "?ack=" + ack);
				var resp = (HttpWebResponse)req.GetResponse();
				using (var sr = new StreamReader( resp.GetResponseStream()))
				{
                    var msg = Serializer.Deserialize<Message>( sr.ReadToEnd());
					Handler( msg);
					// acknowledged only once handled, so a message whose handler threw comes again
					ack = msg.ID.CompactString();
				}
			} catch(Exception ex)
			{
				var err = ex.Message;
                if (err != lastErr)
                {
                    Trace.WriteLine("client error receiving message: " + err);
                    lastErr = err;
                }
				// we simply retry, after some time..
				lock( Lock) // but we can wait for any of our signal events
					Monitor.Wait( Lock, RetryInterval);
			}
		}
	}

	public void Send(Message msg)
	{
		var json = Serializer.Serialize( msg);
		var bytes = Encoding.UTF8.GetBytes( json);

		while(true)
		{
			try
			{
				var req = CreateWebRequest( ServerURL);
				req.Method = "POST";
				var length = bytes.Length;
				req.ContentLength = length;
				var w = req.GetRequestStream();
				w.Write( bytes, 0, length);
				w.Close();
				using var resp = (HttpWebResponse)req.GetResponse();
				// we don't actually read a response
				// but if there's an error, we know the request failed
				return;
			} catch(Exception ex)
			{
				Trace.WriteLine( "client error sending message: " + ex.Message);
				lock( Lock)
					Monitor.Wait( Lock, RetryInterval);
			}
		}
	}


	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (disposing)
			{
				Running = false;
				lock( Lock)
					Monitor.PulseAll( Lock);
			}

			disposedValue = true;
		}
	}

	public void Dispose()
	{
		// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
		Dispose(disposing: true);
	}
}
