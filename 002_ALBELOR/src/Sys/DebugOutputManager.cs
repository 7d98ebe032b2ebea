using System.Diagnostics;
using System.Linq;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Sends Trace and Debug output to the console, once per stream.
    /// </summary>
    public static class DebugOutputManager
    {
        public static void DebugToConsole()
        {
            AddConsoleListener(false);
        }

        public static void DebugToError()
        {
            AddConsoleListener(true);
        }

        static void AddConsoleListener(bool useErrorStream)
        {
            var name = useErrorStream ? "stderr" : "stdout";
            // Check and add happen under one lock, so two threads cannot both add the same stream.
            lock (Trace.Listeners)
            {
                // Matched by name, so repeated calls for one stream add nothing.
                if (Trace.Listeners.OfType<ConsoleTraceListener>().Any(l => l.Name == name))
                    return;
                Trace.Listeners.Add(new ConsoleTraceListener(useErrorStream) { Name = name });
            }
        }
    }
}
