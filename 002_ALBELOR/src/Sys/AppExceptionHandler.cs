using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Catches what the application leaves unhandled: the exception is traced, reported to the
    /// service log when running as a service, and written as the final error message into
    /// FinalErrorMessageLocation (a folder) when one is set.
    /// </summary>
    public class AppExceptionHandler
    {
        public static string FinalErrorMessageLocation;

        public const string FinalErrorFileName = "finalerror.log";

        public UI.Manager.Service Service;

        public AppExceptionHandler()
        {
            // Each instance subscribes again, so with two instances every exception is handled
            // twice.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so anything else is wrapped with its text
            // and Handle always gets an Exception.
            Handle(e.ExceptionObject as Exception ?? new Exception(Convert.ToString(e.ExceptionObject)), e.IsTerminating);
        }

        void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // An unobserved task exception never ends the process here, so it is never reported as
            // terminating.
            Handle(e.Exception, false);
        }

        public void Handle(Exception ex, bool terminating)
        {
            var msg = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} unhandled exception{(terminating ? " (terminating)" : string.Empty)}: {ex}";
            Trace.WriteLine(msg);
            // A failing service log must not stop the file write below.
            try
            {
                Service?.LogError(msg);
            }
            catch (Exception logEx)
            {
                Trace.WriteLine("error logging to service: " + logEx.Message);
            }
            // Read once, so a concurrent change cannot split the null check from the use.
            var location = FinalErrorMessageLocation;
            if (location == null)
                return;
            try
            {
                Directory.CreateDirectory(location);
                // Appends, so earlier final errors stay in the file.
                File.AppendAllText(Path.Combine(location, FinalErrorFileName), msg + Environment.NewLine);
            }
            catch (Exception writeEx)
            {
                Trace.WriteLine($"error writing final error message to {location}: {writeEx.Message}");
            }
        }
    }
}
