using System.Diagnostics;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Writes trace lines to a file, each line after the local date and time, flushed at once.
    /// </summary>
    public class DateTimeTextWriterTraceListener : TextWriterTraceListener
    {
        public DateTimeTextWriterTraceListener(string fileName) : base(fileName)
        {
        }

        public override void WriteLine(string message)
        {
            base.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
            Flush();
        }

        /// <summary>
        /// Adds a listener writing to the file (appending) and returns it.
        /// </summary>
        public static TraceListener AddDebugListener(string fileName)
        {
            var listener = new DateTimeTextWriterTraceListener(fileName);
            Trace.Listeners.Add(listener);
            return listener;
        }

        /// <summary>
        /// Removes and closes the listener, if any, and clears the reference.
        /// </summary>
        public static void RemoveListener(ref TraceListener listener)
        {
            if (listener == null)
                return;
            Trace.Listeners.Remove(listener);
            listener.Dispose();
            listener = null;
        }
    }
}
