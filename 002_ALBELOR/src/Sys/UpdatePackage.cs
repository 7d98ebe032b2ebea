/*
 * Builds and serializes a manifest of the files under an executable's directory, holding the
 * executable's assembly version and, for each file, its path relative to that directory, its
 * length, its last write time in UTC and its MD5 hash. The constructor collects the file list and
 * AddFile measures and hashes each entry. GenerateVersionInfo then rewrites BaseDir as a path
 * relative to a version directory and writes the manifest there in a file named version. Save and
 * Load turn the manifest into XML bytes and back with DataContractSerializer, and
 * UpdateFile.Matches compares two entries by content.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace ALBELOR.Sys
{
    [DataContract]
    public class UpdatePackage
    {
        [DataMember]
        public Version Version;

        /// <summary>
        /// Serialized under the element name File.
        /// </summary>
        [DataContract(Name = "File")]
        public class UpdateFile
        {
            [DataMember]
            public string Path;
            [DataMember]
            public long Length;
            [DataMember]
            public DateTime Timestamp;
            [DataMember]
            public string MD5Hash;

            public bool Matches(UpdateFile other)
            {
                // Equal length and MD5 hash count as a match; Path and Timestamp are ignored.
                return (this.Length == other.Length && this.MD5Hash == other.MD5Hash);
            }

            public override string ToString()
            {
                return Path + " " + Length + " " + Timestamp;
            }
        }

        [DataMember]
        public List<UpdateFile> Files = new List<UpdateFile>();

        [DataMember]
        public string BaseDir;

        public const string VersionFileName = "version";

        public UpdatePackage(string exeFile, string[] files = null)
        {
            AssemblyName assemblyName;
            // A null exeFile means the entry assembly; otherwise the version is read from the
            // file's assembly metadata, which fails for a file that is not an assembly.
            if (exeFile == null)
            {
                var assembly = Assembly.GetEntryAssembly();
                exeFile = assembly.Location;
                assemblyName = assembly.GetName();
            }
            else
            {
                assemblyName = AssemblyName.GetAssemblyName(exeFile);
            }

            Version = assemblyName.Version;

            BaseDir = Path.GetDirectoryName(exeFile);

            if (files == null)
            {
                // The default list is every file in BaseDir and all its subdirectories.
                files = Directory.GetFiles(BaseDir, "*", SearchOption.AllDirectories);
            }

            foreach (var f in files)
            {
                // Each given file must lie under BaseDir, or AddFile throws.
                AddFile(BaseDir, f);
            }
        }

        public static void GenerateVersionInfo(string exeFile, string versionDir, string[] files = null)
        {
            var pkg = new UpdatePackage(exeFile, files);
            var versionDirFull = FullDirectoryPath(versionDir);
            var basedirFull = FullDirectoryPath(pkg.BaseDir);
            // The trailing separator added by FullDirectoryPath makes the prefix test compare
            // whole names, so /pub2/app is not accepted under /pub.
            if (!(basedirFull.StartsWith(versionDirFull)))
            {
                throw new System.Exception($"basedir {basedirFull} should be same or subdir of {versionDirFull}");
            }
            // With versionDir /pub and the executable in /pub/app, BaseDir becomes app/ with its
            // trailing separator; an executable directly in /pub gives an empty BaseDir.
            var basedirRel = basedirFull.Substring(versionDirFull.Length);
            pkg.BaseDir = basedirRel;
            var fn = Path.Combine(versionDir, VersionFileName);
            File.WriteAllBytes(fn, pkg.Save());
            Trace.WriteLine("version info " + fn);
        }

        private static string FullDirectoryPath(string path)
        {
            return Path.GetFullPath(path) + Path.DirectorySeparatorChar;
        }

        public string GetFilePath(UpdateFile file)
        {
            // After Load from a version file, BaseDir is relative to the version directory, so the
            // combined path is relative as well.
            return Path.Combine(BaseDir, file.Path);
        }

        /// <summary>
        /// check only files
        /// </summary>
        private DateTime GetLatestFileWriteTime()
        {
            // MinValue is returned when Files is empty.
            var max = DateTime.MinValue;
            foreach (var f in Files)
            {
                var t = File.GetLastWriteTimeUtc(GetFilePath(f));
                if (t > max)
                {
                    max = t;
                }
            }
            return max;
        }

        internal void AddFile(string baseDir, string path)
        {
            // Appending the separator makes the StartsWith test and the Substring cut below work
            // on whole directory names.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) { baseDir += Path.DirectorySeparatorChar; }
            if (!path.StartsWith(baseDir))
            {
                throw new Exception(path + " has to start with " + baseDir);
            }
            // Files whose name starts with a dot are left out of the manifest.
            if (Path.GetFileName(path).StartsWith("."))
            {
                return;
                // skip .DS_Store, ..
            }
            var pkgfile = new UpdateFile();
            var info = new FileInfo(path);
            pkgfile.Timestamp = info.LastWriteTimeUtc;
            pkgfile.Length = info.Length;
            // The stored path is relative to baseDir, for example "sub\a.dll" on Windows.
            pkgfile.Path = path.Substring(baseDir.Length);
            // Each file is read in full to compute its hash.
            pkgfile.MD5Hash = Tools.GetMD5Hash(path);
            this.Files.Add(pkgfile);
        }

        public static UpdatePackage Load(byte[] bytes)
        {
            // DataContractSerializer does not run the constructor or field initializers, so Files
            // stays null if the XML has no Files element.
            var serializer = new DataContractSerializer(typeof(UpdatePackage));
            using (var s = new MemoryStream(bytes))
            {
                return (UpdatePackage)serializer.ReadObject(s);
            }
        }

        public byte[] Save()
        {
            var serializer = new DataContractSerializer(typeof(UpdatePackage));
            using var s = new MemoryStream();
            serializer.WriteObject(s, this);
            return s.ToArray();
        }
    }
}
