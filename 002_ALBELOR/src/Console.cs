/*
 * Sends WriteLine output to a log file once Create has opened one, and to the process console
 * otherwise. Close writes a last line, closes the file and sends output back to the console.
 * Create does nothing while a file is already open. If the file cannot be opened, the error goes
 * to Trace and output stays on the console.
 */
using System;
using System.IO;

namespace ALBELOR
{
    /// <summary>
    /// Inside the ALBELOR namespace this class hides System.Console.
    /// </summary>
    public class Console
    {
        static StreamWriter _Console;
        public static void WriteLine(string msg)
        {
            // The field is copied to a local so that the null check and the write use the same
            // writer.
            var subconsole = _Console;
            if (subconsole != null)
            {
                subconsole.WriteLine(msg);
            }
            else
            {
                System.Console.WriteLine(msg);
            }

        }

        public static void Create(string logPath = null)
        {
            if (_Console != null)
            {
                return;
            }

            try
            {
                string dir;
                if (logPath == null)
                {
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceLogs");
                    // The default file name is a local timestamp to the second in yyyyMMddHHmmss
                    // form, plus .log.
                    string filename = DateTime.Now.ToString("yyyyMMddHHmmss") + ".log";
                    logPath = Path.Combine(dir, filename);
                }
                else
                {
                    dir = Path.GetDirectoryName(logPath);
                }

                // GetDirectoryName gives an empty string for a bare file name, so no directory is
                // created in that case.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Passing false overwrites an existing file, and AutoFlush writes each line to
                // disk as soon as it is written.
                _Console = new StreamWriter(logPath, false);
                _Console.AutoFlush = true;
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine("cannot create service log in " + logPath + ": " + exp.ToString());
            }
        }

        public static void Close()
        {

            if (_Console != null)
            {
                // This line is written before closing, so it ends up in the file.
                WriteLine("close console log");
                _Console.Close();
                _Console = null;
            }
        }
    }
}
