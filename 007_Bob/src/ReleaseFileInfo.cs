/*
 * Describes one release file by its size, its MD5 hash from Builder.GetMD5Hash and its path
 * relative to baseDir with forward slashes. A file /rel/bin/a.dll under /rel gives bin/a.dll.
 */
namespace Bob
{
    record ReleaseFileInfo(string Path, string MD5Hash, long Length)
    {
        public static ReleaseFileInfo FromFileInfo(FileInfo file, string baseDir)
        {
            string pfad = file.FullName;
            if ( ! pfad.StartsWith(baseDir))
                throw new Exception(pfad + " has to start with " + baseDir);
            string path = pfad[ ( baseDir.Length + (baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar) ? 0 : 1)) .. ].Replace("\\","/");
            return new ReleaseFileInfo(path, Builder.GetMD5Hash(pfad), file.Length);
        }
    }
}
