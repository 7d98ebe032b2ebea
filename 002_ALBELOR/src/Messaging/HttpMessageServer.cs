using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.Web;
#nullable enable
namespace ALBELOR.Messaging;

/// <summary>
/// server side part for a HttpMessageClient
/// </summary>
public class HttpMessageServer
{
	/// <summary>
	/// Requests with this command name are answered here; all others are left to other handlers.
	/// </summary>
	public static class CommandNames
	{
		public const string MessageExchange = "messageexchange";
	}
	private ISerializer Serializer;
	public static readonly string JsonMimeType = MimeTypeMapper.GetMimeType( "message.json");
	string BearerToken;
	Action<Message> Handler; // for the send() requests
	Action<Message> MessageDelivered;// just for confirming the transmission for debugging
	int PeekCount;
	object Lock = new object();
	Queue<Message> Queue = new Queue<Message>();
	bool Running = true;
	public bool DebugQueue = true;

	public TimeSpan PeekTimeout = TimeSpan.FromSeconds( 90);
    /// <param name="handler">for incoming pushes</param>
    public HttpMessageServer(Action<Message> handler, ISerializer serializer, string bearerToken, Action<Message> messageDelivered = null)
	{
		Handler = handler;
		Serializer = serializer;
		BearerToken = bearerToken;
		MessageDelivered = messageDelivered;
	}

	// return true, if this was for us
	public bool HandleRequest(HttpHandlerArgs args)
	{
		var request = args.Request;
		Message msg;
		if (BearerToken != null)
		{
			var a = request.Authorization;
			// The header must match "Bearer " plus the token exactly.
			if (a != "Bearer " + BearerToken)
			{
				Trace.WriteLine( $"invalid authorization for {request}");
				args.Response = new HttpResponse() { Status = "HTTP/1.1 403 Forbidden\r\n" };
				return true;
			}
		}
		if (request.CommandName == CommandNames.MessageExchange)
		{
			// this is for us
			if (request.Method == "POST".ToLower())
			{
				// push a message
				msg = Serializer.Deserialize<Message>( request.ContentText);
				// handle this straight away
				Handler( msg);
                args.Response = new HttpResponse();
			} else { 
				// get messages now, hold request
				var ack = request.HeaderAction["ack"];
				if (ack != null)
				{
					if (DebugQueue) Trace.WriteLine( "got ack " + ack);
					DequeueMessage( ack, request.RemoteIP);
				}
				msg = PeekMessage( request.RemoteIP);
				// No response is set here, so the client sees a failure and polls again.
				if (msg == null) return true; // we need to tell them to repeat
				args.Response = new HttpResponse( Serializer.Serialize( msg), HttpCompressionModes.None) { ContentType = JsonMimeType };
				// return msg
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the head without removing it, waiting up to PeekTimeout per wait. Returns null on
	/// timeout or shutdown. All clients share one queue.
	/// </summary>
	Message PeekMessage(string info)
	{
		lock(Lock)
		{
			if (Queue.Count == 0) // no more data in queue => wait
			{
                // we need to wait for something to appear
                while (Queue.Count==0 && Running)
                {
                    PeekCount++;
				    if (DebugQueue) Trace.WriteLine( $"peek wait on messageserver for client {info} [{PeekCount}]");
				    // Wait releases the lock, letting Send enqueue and pulse.
				    var signaled = Monitor.Wait( Lock, PeekTimeout);
				    PeekCount--;
				    if (!signaled)
				    {
					    if (DebugQueue) Trace.WriteLine( "peek wait ran into timeout for " + info);
					    return null; // this will make the request fail
				    }
                }
			}
			if (!Running) return null;
			// return last message, but keep it
			return Queue.Peek();
		}
	}

	void DequeueMessage(string ack, string info)
	{
		lock( Lock)
		{
			
			if (Queue.Count == 0)
			{
				if (DebugQueue) Trace.WriteLine( "nothing to dequeue for " + info + " and ack " + ack);
				return;
			}
            if (!Running)
            {
                return;
            }
            // Re-entering the lock is allowed for the same thread. The queue is not empty here, so
            // this returns without waiting.
            var msg = PeekMessage( "dequeue:" + info);
			if (msg == null) return;
			// A stale or repeated ack leaves the head in place to be delivered again.
			if (msg.ID.CompactString() != ack)
			{
				if (DebugQueue) Trace.WriteLine( $"peek {msg} but ack {ack} with {info}");
				return; 
			}
			Queue.Dequeue(); // forget message after it has been request and acknowledged
			if (DebugQueue) Trace.WriteLine( $"  remove acked {msg}, remaining: {Queue.Count}");
			MessageDelivered?.Invoke( msg);
		}
	}

	// called by other parts of the program, enqueing new messages
	public void Send(Message message)
	{
		lock(Lock)
		{
			// Pulsing before Enqueue is fine, since woken waiters cannot run until this lock is
			// released and then re-check Count.
			if (Queue.Count == 0)
			{
				// wake up
				Monitor.PulseAll( Lock);
			}
			Queue.Enqueue( message);
			if (DebugQueue) Trace.WriteLine( $"enqueue message for entries {Queue.Count}: {message}");
		}
	}
}
