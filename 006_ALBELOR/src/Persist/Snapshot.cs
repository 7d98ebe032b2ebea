/*
 * Serves a stored file as a single-entry zip download, compressed on the fly into the caller's
 * output stream through the IMimeStreamContent interface. The download name, the entry name and
 * the expiry all come from the object's creation time. A static helper separately compresses a
 * file on disk into a sibling .zip, writing a temporary file first and renaming it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ALBELOR.Net;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;

namespace ALBELOR.Persist
{
    public class Snapshot : IMimeStreamContent
    {
        private string _BaseFilePath;
        private long _Length;

        public Snapshot(string baseFilePath, long length)
        {
            _BaseFilePath = baseFilePath;
            _Length = length;
        }

        /* Content Zip Encoded */

        public const int DefaultCompressionLevel = 9;
        /// <summary>
        /// Set once at construction; the expiry is one day after it.
        /// </summary>
        private DateTime Created = DateTime.Now;
        private const int ChunkSize = 32768;
        public int CompressionLevel = Snapshot.DefaultCompressionLevel;

        /// <summary>
        /// Stream and Bytes return null, so content is delivered only through StreamTo.
        /// </summary>
        Stream IMimeStreamContent.Stream => null;
        string IMimeContent.MimeType => "application/octet-stream";
        byte[] IMimeContent.Bytes => null;

        DateTime IMimeContent.Expires => Created.AddDays(1);

        private string FileNameRoot => Workspace.GetFileNameFromDate(Created);

        string IMimeContent.SaveAsName => FileNameRoot + ".zip";

        bool IMimeContent.ShowInBrowser => false;

        bool IMimeContent.SetContentDisposition => true;

        void IMimeStreamContent.StreamTo(Stream outputStream)
        {
            var t0 = DateTime.UtcNow;
            using (var snapshotStream = new RestrictedFileStream(_BaseFilePath, _Length))
            {
                using (var zipOutputStream = new ZipOutputStream(outputStream, ChunkSize))
                {
                    zipOutputStream.SetLevel(this.CompressionLevel);

                    var entry = new ZipEntry(this.FileNameRoot + ".adf");
                    entry.Size = _Length;
                    entry.DateTime = Created;
                    zipOutputStream.PutNextEntry(entry);

                    snapshotStream.CopyTo(zipOutputStream, ChunkSize);
                    var duration = (DateTime.UtcNow - t0).TotalSeconds;
                    // _Length divided by the double duration gives a double, so a zero duration
                    // yields infinity instead of throwing.
                    Trace.WriteLine($"streamed snapshot size {_Length} in {duration} s {_Length / duration} byte/s");
                }
            }
        }

        /* Static File Compression */

        public static string ZipFile(string filePath, int compressionLevel = Snapshot.DefaultCompressionLevel)
        {
            // Input already ending in .zip, in any case, is returned unchanged and is not deleted.
            if (Path.GetExtension(filePath).ToLower() == ".zip".ToLower())
                return filePath;

            var tempPath = ".zip_";
            // For data/x.adf this gives data/x.zip_ as the temp path and data/x.zip as the final
            // path.
            var tempZipPath = Path.ChangeExtension(filePath, tempPath);
            var newZipPath = Path.ChangeExtension(filePath, ".zip");

            var fileName = Path.GetFileName(filePath);

            // A leftover temp file is removed because the CreateNew open below throws if the file
            // exists.
            if (File.Exists(tempZipPath))
                File.Delete(tempZipPath);

            var fileCreated = File.GetCreationTime(filePath);
            var fileLastWrite = File.GetLastWriteTime(filePath);
            
            // If the .zip already exists, nothing is written, but the source is still deleted and
            // that path is returned.
            if (!File.Exists(newZipPath))
            {
                // FileShare.ReadWrite lets other processes keep writing the source while it is
                // read.
                using (FileStream inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var fileLength = inputStream.Length;
                    using (FileStream outputStream = new FileStream(tempZipPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        using (var zipOutputStream = new ZipOutputStream(outputStream, ChunkSize))
                        {
                            zipOutputStream.SetLevel(compressionLevel);

                            var entry = new ZipEntry(fileName);
                            entry.Size = fileLength;
                            entry.DateTime = fileCreated;
                            zipOutputStream.PutNextEntry(entry);

                            inputStream.CopyTo(zipOutputStream, ChunkSize);
                        }
                    }
                }

                File.SetCreationTime(tempZipPath, fileCreated);
                File.SetLastWriteTime(tempZipPath, fileLastWrite);
                // The rename runs only after all streams are closed, so the .zip name appears only
                // for a complete archive.
                File.Move(tempZipPath, newZipPath);
            }

            File.Delete(filePath);
            return newZipPath;
        }
    }
}
