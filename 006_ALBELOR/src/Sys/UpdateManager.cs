/*
 * Fetches an update into a sibling ".tmp" folder and then launches the copy of the running
 * executable found there, passing it the install directory and this process id. Run() creates that
 * folder and calls StartDirect, which retries DownloadUpdateAndExpand followed by Run(tempPath).
 * The source may be a local zip file, a local directory, or a URL that returns either a zip or an
 * update package manifest; manifest entries that match files already in the app directory are
 * copied from there instead of downloaded. CopyAndRun is the install side: it waits for the given
 * process, stops a configured service, copies the staged folder over the app directory and
 * restarts. State, _DownloadInfo and _PackageInfo are the progress text that ToString reports.
 */
using ALBELOR.Sys;
using ALBELOR.Sys.Ntfs;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;

namespace ALBELOR.Sys
{
    public class UpdateManager
    {

        /// <summary>
        /// In the URL branch, Ready is set in a finally block, so it can appear even after a failed
        /// download.
        /// </summary>
        public enum States
        {
            None,
            Connect,
            Check,
            Download,
            Expand,
            Ready,
            Error
        }

        /// <summary>
        /// Written by the worker and polled by the logging thread-pool item; only the final switch
        /// to Ready is made under the lock.
        /// </summary>
        public States State = States.None;
        /// <summary>
        /// Clearing it stops further retries in StartDirect and makes DownloadFileFromUrl return
        /// null in the middle of a transfer.
        /// </summary>
        public bool Running = true;
        public string UpdateURL;
        int _PercentCompleted;
        private string TempPath;
        private string _DownloadInfo;
        private string _PackageInfo;
        /// <summary>
        /// Both names are written as name=value pairs on the updater's command line by
        /// Run(tempPath).
        /// </summary>
        public const string InstallUpdateCommand = "installupdate";
        public const string WaitForProcessArg = "waitforprocess";

        public UpdateManager(string updateUrl)
        {
            UpdateURL = updateUrl;
        }

        /// <summary>
        /// Chooses the source by what UpdateURL names: an existing file is unzipped, an existing
        /// directory is copied as is, and anything else is parsed as a URI. TempPath must already
        /// be set, which Run() does.
        /// </summary>
        void DownloadUpdateAndExpand()
        {
            Trace.WriteLine("download update from " + UpdateURL);
            if (File.Exists(UpdateURL))
            {
                var bytes = File.ReadAllBytes(UpdateURL);
                ExpandFile(bytes);
                State = States.Ready;
            }
            else if (Directory.Exists(UpdateURL))
            {
                var fromPath = Path.GetFullPath(UpdateURL);
                var toPath = Path.GetFullPath(TempPath);
                // Full paths are compared so that copying the temp folder onto itself is skipped.
                if (fromPath != toPath)
                {
                    Trace.WriteLine("copy from " + fromPath + " => " + toPath);
                    FileTools.Copy(fromPath, toPath);
                }
                State = States.Ready;
            }
            else
            {
                var url = new Uri(UpdateURL);
                // Only the query string is checked: a URL whose query ends in "pkg.zip" is
                // unzipped, while one without such a query is read as a package manifest.
                var isZip = url.Query.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
                State = States.Connect;
                var lockObject = new object();
                // Progress logger: it loops only while State is Download, so it exits at once if
                // it runs before the download starts; otherwise it traces every five seconds or
                // when pulsed.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    while (State == States.Download)
                    {
                        Trace.WriteLine(_DownloadInfo);
                        lock (lockObject)
                        {
                            Monitor.Wait(lockObject, 5000);
                        }
                    }
                });
                try
                {
                    byte[] response = DownloadFileFromUrl(UpdateURL);
                    if (isZip)
                        ExpandFile(response);
                    else
                        DownloadUpdatePackage(response);
                }
                finally
                {
                    // Setting Ready and pulsing under the lock wakes the logger, which then sees
                    // the new state and exits without waiting out its five seconds.
                    lock (lockObject)
                    {
                        State = States.Ready;
                        _DownloadInfo = null;
                        Monitor.Pulse(lockObject);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the manifest, then collects the app directory's existing copies of the listed
        /// files into a second package. Each entry that Matches one of them is copied locally; each
        /// other entry is fetched as UpdateURL?encoded-path. Every staged file ends with the
        /// manifest timestamp as its last-write time.
        /// </summary>
        void DownloadUpdatePackage(byte[] content)
        {
            UpdatePackage package = UpdatePackage.Load(content);
            string appDir = Path.GetDirectoryName(CurrentAppLocation);
            string[] localFiles = package.Files.Select(f => Path.Combine(appDir, f.Path)).Where(File.Exists).ToArray();
            UpdatePackage localPackage = new UpdatePackage(null, localFiles);
            int filesCount = package.Files.Count;
            int n = 0;
            foreach (UpdatePackage.UpdateFile file in package.Files)
            {
                n++;
                // Throws if a manifest path would resolve outside TempPath.
                string tmpPath = CombineWithinBase(TempPath, file.Path);
                string dir = Path.GetDirectoryName(tmpPath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                // Progress text such as "3/10", with " local" appended when the file comes from
                // the app directory.
                string nn = string.Format("{0}/{1}", n, filesCount);
                var localFile = localPackage.Files.FirstOrDefault(file.Matches);
                if (localFile != null)
                {
                    _PackageInfo = nn + " local";
                    string localPath = localPackage.GetFilePath(localFile);
                    FileTools.CopyFileWithDate(localPath, tmpPath, file.Timestamp);
                    Trace.WriteLine(localPath + " => " + tmpPath);
                }
                else
                {
                    _PackageInfo = nn;
                    string remoteFilePath = package.GetFilePath(file);
                    // The package-relative path is sent URL-encoded as the query of the same
                    // update URL.
                    string remoteUrl = UpdateURL + "?" + WebUtility.UrlEncode(remoteFilePath);
                    byte[] data = DownloadFileFromUrl(remoteUrl);
                    File.WriteAllBytes(tmpPath, data);
                    File.SetCreationTimeUtc(tmpPath, file.Timestamp);
                    Trace.WriteLine(remoteUrl + " => " + tmpPath);
                }
                // Applied in both branches, so every staged file carries the manifest timestamp.
                File.SetLastWriteTimeUtc(tmpPath, file.Timestamp);
            }
            _PackageInfo = null;
        }

        /// <summary>
        /// A null buffer is what DownloadFileFromUrl returns after being cancelled through Running.
        /// </summary>
        void ExpandFile(byte[] buffer)
        {
            if (buffer == null)
                throw new Exception("nothing to expand");
            State = States.Expand;
            Trace.WriteLine("expand files to " + TempPath);
            UnzipToPath(buffer, TempPath);
        }

        /// <summary>
        /// Allocates a buffer of the announced length and fills it block by block. When
        /// ContentLength is -1, the whole stream is read at once, pos already equals the length,
        /// and the loop is skipped.
        /// </summary>
        byte[] DownloadFileFromUrl(string downloadUrl)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(downloadUrl);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (var responseStream = response.GetResponseStream())
                {
                    State = States.Download;
                    int contentLength = (int)response.ContentLength;
                    byte[] responseBytes = contentLength < 0 ? ReadAllBytes(responseStream) : new byte[contentLength];
                    int pos = contentLength < 0 ? responseBytes.Length : 0;
                    if (contentLength < 0) contentLength = responseBytes.Length;
                    while (pos < contentLength)
                    {
                        if (!Running)
                            return null;
                        int remaining = contentLength - pos;
                        int blockSize = responseStream.Read(responseBytes, pos, remaining);
                        if (blockSize == 0)
                        {
                            // A stream that ends short of the announced length raises an
                            // exception, which makes StartDirect try again.
                            throw new IOException("connection closed before download completed");
                        }
                        pos += blockSize;
                        // For example, 512 of 2,048 bytes gives 25; the value is raised to at
                        // least 1 so that progress shows as started.
                        _PercentCompleted = (int)(pos * 100L / contentLength);
                        if (_PercentCompleted < 1) _PercentCompleted = 1;
                        _DownloadInfo = " " + _PercentCompleted.ToString() + "% " + pos.ToString("N0") + "/" + contentLength.ToString("N0");
                    }
                    _DownloadInfo = null;
                    // Only a gzip Content-Encoding is decoded, after the loop, so the progress
                    // figures count compressed bytes.
                    if (response.ContentEncoding == "gzip")
                    {
                        using (MemoryStream GZipStream = new MemoryStream(responseBytes))
                        {
                            using (GZipInputStream zStream = new GZipInputStream(GZipStream))
                            {
                                using (MemoryStream reader = new MemoryStream())
                                {
                                    zStream.CopyTo(reader);
                                    responseBytes = reader.ToArray();
                                }
                            }
                        }
                    }
                    return responseBytes;
                }
            }
        }

        /// <summary>
        /// On success, the loop breaks after the updater is launched. Any exception is traced, sets
        /// Error, and restarts from the download.
        /// </summary>
        public void StartDirect()
        {
            int attemts = 0;
            // The post-increment checks 0, 1 and 2, so there are at most three attempts, and fewer
            // if Running is cleared.
            while (Running && attemts++ < 3)
            {
                try
                {
                    DownloadUpdateAndExpand();
                    ProceedUpdateAndTerminate();
                    break;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("updatemanager: " + ex);
                    State = States.Error;
                }
            }
        }

        void ProceedUpdateAndTerminate()
        {
            Run(TempPath);
        }

        public static string CurrentAppLocation
        {
            get { return Tools.ExePath; }
        }

        /// <summary>
        /// Launches the executable with the same file name from tempPath, giving it the current app
        /// directory and this process id. It is launched elevated when the app directory is not
        /// writable.
        /// </summary>
        internal static void Run(string tempPath)
        {
            string curr = CurrentAppLocation;
            string name = Path.GetFileName(curr);
            string updater = Path.Combine(tempPath, name);
            string exeDir = Path.GetDirectoryName(curr);
            // Produces "installupdate=<quoted app dir> waitforprocess=<pid>".
            string updateArgs = InstallUpdateCommand + "=" + AppArguments.QuotedArg(exeDir) + " " + WaitForProcessArg + "=" + Process.GetCurrentProcess().Id;
            if (CanWriteToDirectory(exeDir))
            {
                Trace.WriteLine("start update: " + updater + " " + updateArgs);
                Tools.RunProgram(updater, updateArgs, true);
            }
            else
            {
                Trace.WriteLine("start elevated update : " + updater + " " + updateArgs);
                Tools.RunProgramElevated(updater, updateArgs);
            }
        }

        /// <summary>
        /// Tests write access by creating and deleting a uniquely named .tmp file; any exception
        /// counts as not writable.
        /// </summary>
        private static bool CanWriteToDirectory(string exeDir)
        {
            string testFile = Path.Combine(exeDir, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllText(testFile, "writetest");
                File.Delete(testFile);
                Trace.WriteLine("can write to " + exeDir + ", no elevation needed");
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"cannot write to {exeDir}, elevation needed [{ex.Message}]");
            }
            return false;
        }

        /// <summary>
        /// Any file sitting at the target path is deleted first. Each entry is read fully into
        /// memory; when the size is unknown (-1), ReadAllBytes drains the entry and the read loop
        /// then gets 0 and stops. Separators are normalised for the running OS, and every entry
        /// path is checked to stay under path. Directory entries only create their folder.
        /// </summary>
        public static void UnzipToPath(byte[] filebytes, string path)
        {
            if (File.Exists(path))
                File.Delete(path);
            using (MemoryStream stream = new MemoryStream(filebytes, false))
            {
                using (ZipInputStream s = new ZipInputStream(stream))
                {
                    ZipEntry theEntry;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        long size = theEntry.Size;
                        byte[] content = size < 0 ? ReadAllBytes(s) : new byte[size];
                        int readpos = 0;
                        while (true)
                        {
                            int read = s.Read(content, readpos, (content.Length - readpos));
                            if (read > 0)
                            {
                                readpos += read;
                            }
                            else
                            {
                                break;
                            }
                        }
                        string name = CoreEnvironment.IsWindows ? theEntry.Name.Replace("/", "\\") : theEntry.Name.Replace("\\", "/");
                        string filename = CombineWithinBase(path, name);
                        // create directory
                        string directoryName = Path.GetDirectoryName(filename);
                        if (!Directory.Exists(directoryName))
                            Directory.CreateDirectory(directoryName);
                        if (theEntry.IsDirectory)
                            continue;
                        Trace.WriteLine("  " + filename);
                        File.WriteAllBytes(filename, content);
                    }
                }
            }
        }

        private static byte[] ReadAllBytes(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns the plain Path.Combine result, but only after its full path is shown to equal
        /// the full base path or lie beneath it; case is ignored on Windows. The trailing separator
        /// keeps "upd.tmp2" from passing as inside "upd.tmp", and "..\x" under the base throws.
        /// </summary>
        private static string CombineWithinBase(string basePath, string relativePath)
        {
            string combined = Path.Combine(basePath, relativePath);
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string full = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? Path.Combine(".", relativePath) : combined);
            string rootDir = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            StringComparison comparison = CoreEnvironment.IsWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (!string.Equals(full, root, comparison) && !full.StartsWith(rootDir, comparison))
                throw new IOException("entry path outside of target directory: " + relativePath);
            return combined;
        }

        /// <summary>
        /// Stages into "&lt;appdir&gt;.tmp", a sibling of the app folder: an app in C:\App stages
        /// in C:\App.tmp. Returns false only if that folder cannot be created; download failures
        /// are handled in StartDirect and still return true.
        /// </summary>
        internal bool Run()
        {
            string appDir = Path.GetDirectoryName(Tools.ExePath);
            string tempDir = appDir + ".tmp";
            try
            {
                if (!Directory.Exists(tempDir))
                    Directory.CreateDirectory(tempDir);
            }
            catch (Exception e)
            {
                Trace.WriteLine("error creating " + tempDir + ": " + e.Message);
                return false;
            }
            TempPath = tempDir;
            StartDirect();
            return true;
        }
        /// <summary>
        /// Cached entry-assembly version, shown by ToString while State is None.
        /// </summary>
        static string _VersionInfo;
        public static string VersionInfo
        {
            get
            {
                if (_VersionInfo == null)
                    _VersionInfo = Assembly.GetEntryAssembly().GetName().Version.ToString();
                return _VersionInfo;
            }
        }

        public override string ToString()
        {
            if (State == States.None)
                return VersionInfo;
            else
            {
                // For example "Download 3/10 45% 1,024/2,048", because _DownloadInfo starts with a
                // space.
                string r = State.ToString() + " " + _PackageInfo + _DownloadInfo;
                return r;
            }
        }

        /// <summary>
        /// Runs from the staged copy and targets appDir. It logs to a dot-prefixed file in its own
        /// folder, stops the Windows service if a service config exists for the target exe, waits
        /// for the old process, copies its own folder over appDir, and then restarts the service or
        /// the app.
        /// </summary>
        public static void CopyAndRun(string appDir, int waitForProcessWithId)
        {
            try
            {
                string currExePath = UpdateManager.CurrentAppLocation;
                string currAppDir = Path.GetDirectoryName(currExePath);
                // The copy filter below skips dot-prefixed names, so this log stays in the staging
                // folder.
                string logFile = Path.Combine(currAppDir, "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
                DateTimeTextWriterTraceListener.AddDebugListener(logFile);
                Trace.WriteLine("copy and run update to " + appDir);
                string exePath = Path.Combine(appDir, Path.GetFileName(currExePath));
                bool hasService = false;
                if (CoreEnvironment.IsWindows)
                {
                    hasService = File.Exists(ServiceManager.GetConfigPath(exePath));
                    if (hasService)
                    {
                        Trace.WriteLine("stop service for update");
                        ServiceManager.LoadServiceConfig(exePath);
                        ServiceManager.Stop();
                    }
                }
                string strargs = null;
                // wait for the current app to exit
                {
                    // Zero means there is nothing to wait for. Errors such as the process having
                    // already exited are only traced.
                    if (waitForProcessWithId != 0)
                    {
                        try
                        {
                            Process process = Process.GetProcessById(waitForProcessWithId);
                            if (process != null && !process.HasExited)
                            {
                                while (!process.WaitForExit(5000))
                                    Trace.WriteLine("waiting for exit of process #" + process.Id + " " + process.ProcessName + " " + process.MainModule.FileName);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("error finding or waiting for process #" + waitForProcessWithId + ": " + ex.Message);
                        }
                    }
                }
                Trace.WriteLine("copy update files from " + currAppDir + " to " + appDir);
                // copy all
                List<string> files = null;
                // Retries the whole copy every three seconds, with no limit, until it finishes
                // without an exception. files is recreated on each pass, so it lists only the last
                // attempt's targets.
                while (true)
                {
                    try
                    {
                        files = new List<string>();
                        FileTools.Copy(currAppDir, appDir, (from, to) =>
                        {
                            // Returning null tells FileTools.Copy to skip the file; this excludes
                            // dot-prefixed files such as the update log.
                            if (Path.GetFileName(from).StartsWith(".")) return null;
                            Trace.WriteLine(from + " => " + to);
                            files.Add(to);
                            return to;
                        });
                        break;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("problem copying, retrying shortly: " + ex.Message);
                        Thread.Sleep(3000);
                    }
                }
                if (CoreEnvironment.IsWindows)
                {
                    // Deletes the Zone.Identifier alternate stream, which Windows uses to mark
                    // files as downloaded.
                    foreach (var file in files)
                        RemoveZoneMarkFromFile(file);
                }
                if (hasService)
                {
                    Trace.WriteLine("restart service after update");
                    ServiceManager.Start();
                }
                else
                {
                    // strargs is never assigned, so the app is restarted without arguments.
                    Trace.WriteLine("run " + exePath + " " + strargs);
                    Tools.RunProgram(exePath, strargs, false);
                }
                Trace.WriteLine("update done");
            }
            finally
            {
                Trace.Flush();
            }
        }

        /// <summary>
        /// Errors are only traced, so one file cannot stop the rest of the update.
        /// </summary>
        private static void RemoveZoneMarkFromFile(string file)
        {
            try
            {
                FileInfo fi = new FileInfo(file);
                if (FileSystem.AlternateDataStreamExists(fi, "Zone.Identifier"))
                {
                    Trace.WriteLine("remove zone mark from " + file);
                    FileSystem.DeleteAlternateDataStream(fi, "Zone.Identifier");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error removing zone mark from " + file + ": " + ex.Message);
            }
        }
    }
}
