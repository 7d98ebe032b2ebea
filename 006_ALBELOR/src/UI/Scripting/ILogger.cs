/*
 * Defines the event categories and the logger contract for recording session events and errors,
 * with a log name and restart.
 */
using System;

namespace ALBELOR.UI.Scripting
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
        Bitmap
    }

    public interface ILogger
    {
        void LogError(string error);

        void LogEvent(LogEvents logevent, string msg);

        string LogName { get; }

        void Restart();
    }
}
