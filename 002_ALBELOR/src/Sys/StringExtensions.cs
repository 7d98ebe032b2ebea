namespace ALBELOR.Sys
{
    public static class StringExtensions
    {
        public static string QuotedPath(this string path)
        {
            return ProcessRunner.QuotedPath(path);
        }
    }
}
