/*
 * Declares log event kinds and a logger contract that records errors or typed event messages,
 * exposes its log name and can restart.
 */
using System;

namespace ALBELOR.UI.Manager
{
    public enum LogEvents
    {
        None,
        Command,
        Latency,
        Action,
        Message,
        Error,
        Info,
        RequestInfo,
        Bitmap,
        StartLog,
        Debug,
        ProtocolSessionEvent
    }
	
	public interface ILogger
	{
        void LogError(string error);
		void LogEvent(LogEvents logevent, string msg);
		string LogName{get;}
        void Restart();	
	}			
}
