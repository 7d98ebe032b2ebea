using System.IO;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Path helpers that accept both separators, so paths written on Windows work elsewhere too.
    /// </summary>
    public static class IO
    {
        public const string UncPrefix = @"\\";

        /// <summary>
        /// Turns / and \ into the platform's separator and folds doubled separators, keeping a
        /// leading UNC prefix. Null stays null.
        /// </summary>
        public static string NormalizeToFilePath(string path)
        {
            if (path == null)
                return null;
            var sep = Path.DirectorySeparatorChar;
            var unc = path.StartsWith(UncPrefix);
            path = path.Replace('\\', sep).Replace('/', sep);
            var doubled = new string(sep, 2);
            var start = unc ? 2 : 0;
            while (path.IndexOf(doubled, start, StringComparison.Ordinal) >= 0)
                path = path.Substring(0, start) + path.Substring(start).Replace(doubled, sep.ToString());
            return path;
        }

        public static string GetDirectoryName(string path)
        {
            return path == null ? null : Path.GetDirectoryName(NormalizeToFilePath(path));
        }

        public static void WriteTextFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }
    }
}
