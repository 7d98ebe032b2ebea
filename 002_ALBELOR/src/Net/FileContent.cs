using System.IO;
using ALBELOR.Sys;

namespace ALBELOR.Net;

/// <summary>
/// Files below a base folder, read by their relative path.
/// </summary>
public class FileContent
{
    readonly string _BasePath;

    public FileContent(string basepath)
    {
        _BasePath = Path.GetFullPath(IO.NormalizeToFilePath(basepath));
    }

    /// <summary>
    /// The bytes of the file, or null when it does not exist or lies outside the base folder.
    /// </summary>
    public byte[] this[string relativePath]
    {
        get
        {
            var path = Path.GetFullPath(Path.Combine(_BasePath, IO.NormalizeToFilePath(relativePath).TrimStart(Path.DirectorySeparatorChar)));
            var prefix = _BasePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!path.StartsWith(prefix, StringComparison.Ordinal) || !File.Exists(path))
                return null;
            return File.ReadAllBytes(path);
        }
    }
}
