using System.IO;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Appends lines to log files; the folders of a file are made on the way, and either path
    /// separator may be used.
    /// </summary>
    public static class LogFile
    {
        static readonly object LockObject = new object();

        public static void WriteLine(string filePath, string text)
        {
            var path = IO.NormalizeToFilePath(filePath);
            lock (LockObject)
            {
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.AppendAllText(path, text + Environment.NewLine);
            }
        }
    }
}
