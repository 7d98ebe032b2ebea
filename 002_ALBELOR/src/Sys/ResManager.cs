using System.IO;
using System.Linq;
using System.Reflection;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Opens files and embedded resources as streams.
    /// </summary>
    public static class ResManager
    {
        /// <summary>
        /// Null when the file does not exist; the caller disposes the result.
        /// </summary>
        public static ResInfo ReadFile(string path)
        {
            path = IO.NormalizeToFilePath(path);
            if (!File.Exists(path))
                return null;
            var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return new ResInfo(stream, Path.GetFullPath(path), stream.Length);
        }

        /// <summary>
        /// The resource whose manifest name is the given name or ends with "." and the name; null
        /// when there is none.
        /// </summary>
        public static Stream GetAssemblyResourceStream(Assembly assembly, string name)
        {
            var resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == name || n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
            return resourceName == null ? null : assembly.GetManifestResourceStream(resourceName);
        }
    }
}
