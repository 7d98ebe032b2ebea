using System.IO;

namespace ALBELOR.Sys
{
    public static class FileCopy
    {
        /// <summary>
        /// Clears the read-only flag, e.g. of a file copied from a read-only source.
        /// </summary>
        public static void SetWriteable(string path)
        {
            var attributes = File.GetAttributes(path);
            if ((attributes & FileAttributes.ReadOnly) != 0)
                File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
        }
    }
}
