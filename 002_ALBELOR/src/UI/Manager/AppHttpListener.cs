/*
 * Declares two contracts. A service application holds a Service and can run or quit. A session
 * tracks its id, hash, security flag and timestamps, can be touched, polled and terminated,
 * executes HTTP requests, records request info and accepts a logger.
 */
using System;
using System.Net.Mime;
using System.Net.Sockets;

using ALBELOR.Sys;
using ALBELOR.Net;

namespace ALBELOR.UI.Manager
{
	public interface IServiceApplication
	{
		ALBELOR.UI.Manager.Service Service{get;set;}
		void RunInternal();
		void Quit();	
	}	

	public interface ISimpleSession
	{
        void ResetCallId();

		int Id{get;set;}
		string Hash{get;set;}
		bool Secure{get;set;}
		bool Running{get;}
        void Terminate();
		DateTime CreationTime{get;}
		DateTime LinkExpires{get;}
		DateTime SessionExpires {get;}
		DateTime LastInteractionTime{get;}

		void Touch(bool userinteraction);
		void Poll(Action pollCallback);
		HttpResponse ExecRequest(HttpRequest request );       
		void SetRequestInfo(HttpRequest request );
		string RequestInfo{get;}
	  void SetLogger(ILogger logger);
	}
}
