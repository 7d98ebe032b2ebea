/*
 * Listens on one or more address/port pairs and passes each request to DoRequest, which here only
 * logs it and returns null. A background thread started in the constructor wakes every
 * GroomInterval seconds and terminates sessions that have stopped or whose link or session time
 * has expired. Stop clears the running flag that ends that loop, closes every listener and
 * terminates all remaining sessions. SessionList is keyed by each session's Hash.
 */
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using ALBELOR.UI.Web;

namespace ALBELOR.UI.Web
{
	public class ProtocolServer
	{
		public Cache<string, ISimpleSession> SessionList = new Cache<string, ISimpleSession>(null);
		private DateTime StartTime;
		/// <summary>
		/// A value of 0 is replaced with 60 when the groomer thread starts.
		/// </summary>
		public static int GroomInterval = 60;	// seconds

		private ProtocolSocket.RequestDelegate _RequestCallback;
		private bool _Running;
		public List<ProtocolSocket> ListenList = new List<ProtocolSocket>();

		public ProtocolServer()
		{
			_RequestCallback = DoRequest;
			StartTime = DateTime.UtcNow;
			_Running = true;
			Tools.StartBackgroundThread($"{nameof(ALBELOR)}.WebServer.SessionGroomer{this.GetHashCode():X8}", GroomSessionList);
		}
		public ProtocolSocket PrimaryListener {
			get { return ListenList.FirstOrDefault(); }
		}
		public void Listen(string addrport)
		{
			Listen(new IPAddressAndPort(addrport));
		}
		public void Listen(IPAddressAndPort addrport)
		{
			lock(ListenList) {
				// A repeated address/port is ignored, so calling Listen twice on the same endpoint
				// opens one socket.
				if(ListenList.Exists(entry => entry.IPAddressAndPortInfo.AddressAndPort == addrport.AddressAndPort)) {
					Trace.WriteLine("protocolserver already listening on "+ addrport);
					return;
				}
				Trace.WriteLine("protocolserver listen on "+ addrport);
				ProtocolSocket socket = new ProtocolSocket(addrport, _RequestCallback);
				ListenList.Add(socket);
				// Port 0 lets the system pick a port; ListenerPort then reports the port that was
				// actually bound.
				if(addrport.Port == 0) {
					Trace.WriteLine("protocolserver listen on effective port " + socket.ListenerPort);
				}
			}
		}
		public virtual void Stop()
		{
			_Running = false;
			StopListen();
			ISimpleSession[] sessions = SessionList.Values;
			// the primary listener may still be attempting to establish a session..
			// remove those anyway..
			TerminateSessions(sessions);
		}
		private void StopListen()
		{
			lock(ListenList) {
				foreach(ProtocolSocket entry in ListenList) {
					entry.Close();
				}
				ListenList.Clear();
			}
		}
		~ProtocolServer()
		{
			StopListen();
		}
		void TerminateSessions(IEnumerable<ISimpleSession> sessions)
		{
			foreach(ISimpleSession session in sessions) {
				TerminateSession(session);
			}
		}
		protected virtual IProtocolResponse DoRequest(ProtocolRequest request)
		{
			if(Logger != null && request.Ready) {
				Logger.LogEvent(LogEvents.Debug, request.LogInfo);
			}
			return null;
		}

		public ILogger Logger;

		private void GroomSessionList()
		{
			if(GroomInterval == 0) {
				GroomInterval = 60;
			}
			while(_Running) {
				// The interval is read on every pass, so a changed GroomInterval applies from the
				// next sleep. Stop takes effect only after the current sleep ends.
				Thread.Sleep(GroomInterval * 1000);
				if(Logger != null) {
					Logger.Restart();
				}
				TerminateTimeoutSessions();
			}
		}
		public void TerminateSession(ISimpleSession session)
		{
			if(session == null) {
				return;
			}
			// Errors from Terminate are traced and logged, but the session is still removed from
			// SessionList below.
			try {
				if(session.Running) {
					session.Terminate();
				}
			}
			catch(Exception ex) {
				Trace.WriteLine("error terminating session #" + session.Id + ": " + ex.ToString());
				if(Logger != null) {
					Logger.LogError(ex.ToString());
				}
			}
			SessionList.Remove(session.Hash);
			Trace.WriteLine("terminated session #" + session.Id);
		}
		private void TerminateTimeoutSessions()
		{
			List<ISimpleSession> dead = null;
			DateTime now = DateTime.Now;
			foreach(ISimpleSession session in SessionList.Values) {
				// A session is dead if it is not running, or if either its link or its session
				// expiry has passed. Dead sessions are collected first and terminated after the
				// loop.
				if(!session.Running || session.LinkExpires <= now || session.SessionExpires <= now) {
					if(dead == null) {
						dead = new List<ISimpleSession>();
					}
					Trace.WriteLine($"{now.ToLongTimeString()} session [{session}] timeout" 
						+ (session.LinkExpires <= now ? " link" : string.Empty) 
						+ (session.SessionExpires <= now ? " session" : string.Empty)
						);
					dead.Add(session);
				}
			}
			if(dead != null) {
				TerminateSessions(dead);
			}
		}
		/// <summary>
		/// Get the first listen port. This is usually the only one used.
		/// </summary>
		/// <value>The first listen port.</value>
		public int FirstListenPort {
			get {
				try {
					List<ProtocolSocket> list = ListenList;
					// Returns 0 when nothing is listening, and also when reading the port throws.
					return list==null || list.Count == 0 ? 0 : list.First().ListenerPort;
				}
				catch(Exception ex) {
					Trace.WriteLine("error getting first listen port: "+ex.ToString());
					return 0;
				}
			}
		}
	}
}
