using System.Linq;

namespace ALBELOR.Sys
{
    public static class StringExtensions
    {
        public static string QuotedPath(this string path)
        {
            return ProcessRunner.QuotedPath(path);
        }

        /// <summary>
        /// Each line trimmed, empty lines left out, lines joined by "\n"; null stays null. Line
        /// breaks are kept, so script text keeps its meaning.
        /// </summary>
        public static string Compact(this string text)
        {
            if (text == null)
                return null;
            var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);
            return string.Join("\n", lines);
        }
    }
}
