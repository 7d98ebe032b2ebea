/*
 * Collects static helpers an application shares: finding its own executable and the directories
 * derived from it, searching upward through parent directories for project or resource paths, hex
 * and MD5 string conversions, starting child processes with optional line-by-line output capture,
 * stack and version text for tracing, and Windows console and beep calls. ExePath, ExeDirectory
 * and AppDirectory are computed once and cached in static fields, each built from the one before,
 * so SetExeDirectory only takes effect if it is called before the first read of any of them. The
 * FindFullPath overloads all lead into one recursive walk that climbs one parent directory at a
 * time until it finds a match or reaches the root. The ExecProgram overloads wrap RunProgram and
 * then block until the child exits.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace ALBELOR.Sys
{
    public class Tools
    {
        /// <summary>
        /// The values are passed unchanged to the user32 MessageBeep call below.
        /// </summary>
        public enum MessageBeepType : int
        {
            Default = -1,
            Ok = 0x00000000,
            Error = 0x00000010,
            Question = 0x00000020,
            Warning = 0x00000030,
            Information = 0x00000040,
        }

        // https://pinvoke.net/default.aspx/user32.beep

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool MessageBeep(MessageBeepType type);

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowThreadProcessId(
IntPtr hWnd,
out int lpdwProcessId);

        /// <summary>
        /// Cache for ExePath; once set, it is never recomputed, even if SetExeDirectory is called
        /// later.
        /// </summary>
        private static string _ExePath;
        /// <summary>
        /// Directory that replaces the real one in GetExePath; null and empty both mean no
        /// override.
        /// </summary>
        private static string _ExeDirectoryOverride;

        public static string ExePath
        {
            get
            {
                // The ??= assignment computes the path only on the first read; ForceExeExtension
                // then turns a name such as App.dll into App.exe.
                return _ExePath ??= ForceExeExtension(GetExePath());
            }
        }

        public static void SetExeDirectory(string exeDirectory)
        {
            // This has an effect only before ExePath is first read, because that result is cached,
            // and ExeDirectory and AppDirectory are cached from it.
            _ExeDirectoryOverride = exeDirectory;
        }

        /// <summary>
        /// Yields candidate paths lazily and in order: entry assembly, calling assembly, then the
        /// first command-line argument. A consumer that stops at a usable value never reaches the
        /// throw, which runs only once all three have been passed.
        /// </summary>
        internal static IEnumerable<string> cs()
        {
            yield return Assembly.GetEntryAssembly()?.Location;
            yield return Assembly.GetCallingAssembly()?.Location;
            yield return Environment.GetCommandLineArgs()[0];
            throw new Exception("cannot find possible path for exe");
        }

        private static string GetExePath()
        {
            // Takes the first candidate that is neither null nor empty; if all three are, moving
            // past the last one runs the iterator's throw, and that exception leaves this method.
            foreach (var candidateExePath in cs())
            {
                if (!string.IsNullOrEmpty(candidateExePath))
                {
                    var res = candidateExePath;
                    if (_ExeDirectoryOverride != null && _ExeDirectoryOverride != "")
                    {
                        // Only the candidate's file name is kept; with override /opt/x and
                        // candidate /build/App.dll the result is /opt/x/App.dll.
                        res = Path.Combine(_ExeDirectoryOverride, Path.GetFileName(candidateExePath));
                    }
                    // GetFullPath resolves a relative candidate against the current directory.
                    return Path.GetFullPath(res);
                }
            }

            return null;
        }

        private static string ForceExeExtension(string path)
        {
            // The comparison ignores case, so App.EXE is kept as it is; a path with no extension
            // gets .exe added.
            if (!Path.GetExtension(path).Equals(".exe", StringComparison.OrdinalIgnoreCase))
            {
                Trace.WriteLine("force .exe as extension on " + path);
                var newpath = Path.ChangeExtension(path, ".exe");
                return newpath;
            }
            return path;
        }

        private static string _ExeDirectory;

        public static string ExeDirectory
        {
            get
            {
                // Derived from the cached ExePath and then cached itself.
                return _ExeDirectory ??= Path.GetDirectoryName(ExePath);
            }
        }

        private static string _AppDirectory;

        public static string AppDirectory
        {
            get
            {
                // Parent of the executable's directory, e.g. /opt/app/bin gives /opt/app.
                return _AppDirectory ??= Path.GetFullPath(Path.Combine(ExeDirectory, ".."));
            }
        }

        public static string DirectorySeparatorString = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// Compares the lengths first, then the bytes in order, and returns false at the first
        /// difference; two empty arrays count as equal.
        /// </summary>
        public static bool BytesAreEqual(byte[] data, byte[] original)
        {
            int length = data.Length;
            if (length != original.Length)
            {
                return false;
            }

            for (int i = 0; i < length; i++)
            {
                if (data[i] != original[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static string ByteArrayToHexString(byte[] bytes, bool space = false)
        {
            // A bytesperline of 0 means no line breaks at all.
            return ByteArrayToHexString(bytes, 0, space);
        }

        /// <summary>
        /// bytes to string, with a new line every bytesperline
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes, int bytesperline, bool space = false)
        {
            var res = new StringBuilder();
            int linecount = 0;
            foreach (var b in bytes)
            {
                // X2 gives two uppercase hex digits, e.g. 10 becomes 0A.
                res.Append(b.ToString("X2"));
                if (space)
                {
                    res.Append(' ');
                }
                if (bytesperline > 0)
                {
                    // linecount counts every byte written so far, so with bytesperline 4 a newline
                    // follows the 4th, 8th and 12th byte. With space set, the space comes before
                    // the newline, and a byte count that is a multiple of bytesperline leaves a
                    // trailing newline.
                    if (++linecount >= bytesperline && (linecount % bytesperline) == 0)
                    {
                        res.Append(Environment.NewLine);
                    }
                }
            }
            return res.ToString();
        }

        private static byte HexValueOfChar(char c)
        {
            // Expects an uppercase hex digit: '7' - '0' gives 7, and 'C' - ('A' - 10) = 67 - 55
            // gives 12. Other characters are not rejected and yield whatever the subtraction
            // produces.
            return (byte)(c - (char.IsDigit(c) ? '0' : 'A' - 10));
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            // Uppercasing first lets lowercase digits pass through HexValueOfChar. Removing
            // carriage returns, newlines, tabs and spaces lets the output of ByteArrayToHexString
            // parse back, e.g. "0a ff" becomes {0x0A, 0xFF}.
            hex = hex
                .ToUpperInvariant()
                .Replace("\r", string.Empty)
                .Replace("\n", string.Empty)
                .Replace("\t", string.Empty)
                .Replace(" ", string.Empty);
            // Two characters make one byte; an odd number of digits left after stripping makes
            // hex[pos + 1] read past the end and throw IndexOutOfRangeException.
            byte[] res = new byte[hex.Length / 2];
            int i = 0;
            for (int pos = 0; pos < hex.Length; pos += 2)
            {
                // The first digit is shifted into the upper four bits and the second is OR'ed into
                // the lower four.
                res[i++] = (byte)((HexValueOfChar(hex[pos]) << 4) | HexValueOfChar(hex[pos + 1]));
            }
            return res;
        }

        public static bool ObjectValuesEqual(object a, object b)
        {
            if (a == null)
            {
                // Two nulls are equal; when a is not null, the outcome is whatever a's Equals
                // returns.
                return b == null;
            }
            return a.Equals(b);
        }

        public static string NullEmpty(string text)
        {
            // Only the empty string becomes null; null and every other string pass through
            // unchanged.
            return text == string.Empty ? null : text;
        }

        public static string ObjString(object obj)
        {
            return obj == null ? "<null>" : obj.ToString();
        }

        public static string ObjType(object obj)
        {
            return obj == null ? "<null>" : obj.GetType().FullName;
        }


        /// <summary>
        /// start from location of assembly, go up (in case running from bin\Debug)
        /// and stop when a file named FILENAME.home is found to get base directory
        /// </summary>
        public static string ProjectBasePath(System.Reflection.Assembly asm)
        {
            // The marker name is the assembly's file name plus .home, e.g. App.dll.home. The walk
            // checks the assembly's directory and every ancestor up to the root; if no marker is
            // found, path still holds the assembly's own directory, and that is returned.
            var start = asm.Location;
            string path = IO.GetDirectoryName(start);
            string test = Path.GetFileName(start) + ".home";
            // dir.Parent is null at the root, which ends the loop.
            for (var dir = new DirectoryInfo(path); dir != null; dir = dir.Parent)
            {
                var home = new FileInfo(Path.Combine(dir.FullName, test));
                if (home.Exists)
                {
                    path = dir.FullName;
                    break;
                }
            }
            return path;
        }

        /// <summary>
        /// using entry assembly, see ProjectBasePath(System.Reflection.Assembly)
        /// </summary>
        public static string ProjectBasePath()
        {
            return ProjectBasePath(System.Reflection.Assembly.GetEntryAssembly());
        }

        /// <summary>
        /// if relative path, treat it as relative to project base
        /// </summary>
        /// <param name="path">must be normalized and if relative, relative to project base, if null, use project base directory</param>
        /// <param name="create">create directory tree</param>
        /// <returns></returns>
        public static string GetFullBasePath(string path, bool create)
        {
            if (path == null)
            {
                // A null path means the project base itself.
                path = ".";
            }
            if (!Path.IsPathRooted(path))
            {
                // A relative path resolves against ProjectBasePath() of the entry assembly, not
                // the current directory; the result is not passed through GetFullPath, so a "."
                // segment stays in it.
                path = Path.Combine(ProjectBasePath(), path);
            }
            if (create)
            {
                // CreateDirectory creates every missing level and does nothing if the directory
                // already exists.
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// must be innermost directory matching to get full path from basepath/relpath/file
        /// stands like ALBELOR.Sys\in\linux64, where ignore list could be ["bin", "Debug", "Release"]
        /// </summary>
        /// <param name="ignore">names to remove from path, like bin, Debug, Release</param>
        /// <returns></returns>
        private static string ProjectBasePath(string[] ignore)
        {
            // Strips trailing directory names found in ignore, compared without case. With
            // ...\proj\bin\Debug and ignore [bin, Debug, Release], the first pass moves from Debug
            // to bin, the second from bin to proj, and the third changes nothing, which ends the
            // loop.
            var path = new DirectoryInfo(IO.GetDirectoryName(ExePath));
            DirectoryInfo prev = null;
            while (prev != path)
            {
                prev = path;
                // if not matching, take parent, continue until no change
                foreach (var ig in ignore)
                {
                    // Each entry is tested against the path as it stands after earlier entries in
                    // the same pass, so one pass can remove several levels.
                    if (string.Compare(path.Name, ig, true) == 0)
                    {
                        path = path.Parent;
                    }
                }
            }
            return path.FullName;
        }

        /// <summary>
        /// directory must exist?
        /// </summary>
        /// <returns>null if not existing file</returns>
        public static string FindFullPath(string basepath, string relpath, string file, bool checkiffileexists)
        {
            // Rejects control characters before normalizing; null arguments are allowed and skip
            // the check.
            CheckValidPathChars(basepath);
            CheckValidPathChars(relpath);
            CheckValidPathChars(file);

            // normalize mixed or double / as in some strange backup tools
            basepath = IO.NormalizeToFilePath(basepath);
            relpath = IO.NormalizeToFilePath(relpath);
            file = IO.NormalizeToFilePath(file);

            return FindFullPathInternal(basepath, relpath, file, checkiffileexists);
        }

        /// <summary>
        /// Recursive upward search: at each level it tries basepath/relpath, and on failure repeats
        /// from the parent of basepath. With basepath /a/b, relpath www and file index.html it
        /// tries /a/b/www/index.html, then /a/www/index.html, then /www/index.html.
        /// </summary>
        private static string FindFullPathInternal(string basepath, string relpath, string file, bool checkiffileexists)
        {
            try
            {
                // A base that does not exist ends the search with null, unless it starts with
                // IO.UncPrefix.
                if (!(Directory.Exists(basepath) || basepath.StartsWith(IO.UncPrefix)))
                {
                    return null;
                }

                // candidate for bin/www
                var candidate = Path.Combine(basepath, relpath);
                candidate = Path.GetFullPath(candidate);

                if (Directory.Exists(candidate))
                {
                    // if no file requested, just the first matching path
                    if (file == null)
                    {
                        // With no file requested, the first existing relpath directory is the
                        // answer.
                        return candidate;
                    }

                    var candidateFile = Path.Combine(candidate, file);
                    // check exists for file
                    if (!checkiffileexists || File.Exists(candidateFile))
                    {
                        // Without checkiffileexists, the file path is returned as soon as the
                        // directory exists, even if the file itself is absent.
                        return candidateFile;
                    }
                }

                // go up (upper will end with .. in path)
                string upper = Path.Combine(basepath, "..");
                upper = Path.GetFullPath(upper);
                // At the root, the parent resolves to the same path, which stops the recursion;
                // e.g. GetFullPath of "/.." is "/".
                if (upper == basepath)
                {
                    return null;
                }

                return FindFullPathInternal(upper, relpath, file, checkiffileexists);
            }
            catch (Exception ex)
            {
                // Any exception, such as one from an unreadable directory, is traced and turned
                // into a null result.
                Trace.WriteLine(ex.ToString());
            }
            return null;
        }

        private static void CheckValidPathChars(string path)
        {
            if (path == null)
            {
                return;
            }

            var cs = path.ToCharArray();
            for (int i = 0; i < cs.Length; i++)
            {
                // Characters 0 to 31 are the ASCII control characters.
                if (cs[i] < 32)
                {
                    throw new Exception("invalid characters < 32 in " + path);
                }
            }
        }

        public static string PathWithTrailingSeparator(string path)
        {
            // Only the platform separator is checked, so on Windows a path ending in '/' still
            // gets a backslash appended.
            if (!path.EndsWith(Tools.DirectorySeparatorString))
            {
                return path + Tools.DirectorySeparatorString;
            }
            return path;
        }

        public static string FindFullPath(string path, string file, bool checkiffileexists)
        {
            try
            {
                // A relative path is searched for upward, starting at the entry assembly's
                // directory. A rooted path becomes the base itself, with an empty relpath that
                // Path.Combine leaves unchanged, so the search starts at that directory and
                // continues through its parents if file is not found there.
                if (!Path.IsPathRooted(path))
                {
                    return FindFullPath(GetEntryAssemblyDirectory(), path, file, checkiffileexists);
                }
                return FindFullPath(path, "", file, checkiffileexists);
            }
            catch (Exception ex)
            {
                // Exceptions from the nested calls, including the one CheckValidPathChars throws,
                // are traced and become null.
                Trace.WriteLine(ex.ToString());
            }
            return null;
        }

        public static string FindFullPath(string path)
        {
            // Directory only: file is null, so the first existing match for path is returned.
            return FindFullPath(path, null, false);
        }

        /// <summary>
        /// use at least \\..\relpath [if \\bin\www\] and then up to 20?
        /// </summary>
        public static string FindFullFile(string filepath, bool checkifexists)
        {
            // normalize mixed or double / as in some strange backup tools
            filepath = IO.NormalizeToFilePath(filepath);
            // The directory part is searched for upward, and the file name is looked up in each
            // match.
            var d = IO.GetDirectoryName(filepath);
            var f = Path.GetFileName(filepath);
            return FindFullPath(d, f, checkifexists);
        }

        public static string FindFullFile(string filepath)
        {
            // By default the file must exist.
            return FindFullFile(filepath, true);
        }

        public static string GetEntryAssemblyDirectory()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry == null)
            {
                // Without an entry assembly, the current directory is used instead.
                return Path.GetFullPath("."); // test
            }
            // AppContext.BaseDirectory is used when IO.GetDirectoryName yields null.
            return IO.GetDirectoryName(entry.Location) ?? AppContext.BaseDirectory;
        }

        public static void ShowStack()
        {
            Trace.WriteLine(GetStackInfo());
        }

        public static string GetStackInfo()
        {
            StringBuilder sb = new StringBuilder();
#pragma warning disable CA1416 // Validate platform compatibility
            // stacktrace is not suported: It is not supported on browser or when compiling with ahead-of-time (AOT). maybe choose a way for every platform
            var st = new StackTrace(true);
#pragma warning restore CA1416 // Validate platform compatibility
            // Starts at 1 to skip GetStackInfo's own frame; GetFileLineNumber gives 0 when no
            // symbol information is available.
            for (int i = 1; i < st.FrameCount; i++)
            {
                var stf = st.GetFrame(i);
                MethodBase mb = stf.GetMethod();
                sb.Append(mb.DeclaringType.FullName + "." + mb.Name + "[" + stf.GetFileLineNumber() + "] ");
            }
            return sb.ToString();
        }

        public static void ShowFullStack()
        {
            Trace.WriteLine(GetFullStackInfo());
        }

        public static string GetFullStackInfo()
        {
#pragma warning disable CA1416 // Validate platform compatibility
            // stacktrace is not suported: It is not supported on browser or when compiling with ahead-of-time (AOT). maybe choose a way for every platform
            var st = new StackTrace(new StackFrame(1));
#pragma warning restore CA1416 // Validate platform compatibility
            // The trace is built from a single frame, one level up from this method, so the text
            // describes only the caller's frame.
            return st.ToString();
        }

        /// <summary>
        /// given "SomeMethodName" will return something such as
        /// "c:\projects\codesnippets\CodeSnippets(3,13): SomeMethodName() returns void"
        /// can be turned into clickable " : 3" in visual studio output window
        /// </summary>
        public static string CurrentLineInfo
        {
            get
            {
                // Frame 1 is the caller of this getter; true asks for file, line and column, which
                // come back as null or 0 without symbols.
                var sf = new StackFrame(1, true);
                return sf.GetFileName() + "(" + sf.GetFileLineNumber() + "," + sf.GetFileColumnNumber() + "): " + sf.GetMethod();
            }
        }

        public static string GetVersionInfo()
        {
            // GetExecutingAssembly is the assembly that contains Tools, not necessarily the
            // application's entry assembly; the same holds in GetDLLVersion.
            return Assembly.GetExecutingAssembly().FullName;
        }

        public static Version GetDLLVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public static bool Is64Bit
        {
            // Pointer size reflects the current process, so a 32-bit process on a 64-bit OS
            // reports false.
            get { return IntPtr.Size == 8; }
        }

        public static bool IsElevated
        {
            get
            {
                // WindowsIdentity works only on Windows.
                var wi = System.Security.Principal.WindowsIdentity.GetCurrent();
                var wp = new System.Security.Principal.WindowsPrincipal(wi);
                return wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }

        public static Process RunProgramElevated(string pgm, string args)
        {
            // Checked before starting, so a missing program throws FileNotFoundException instead
            // of failing inside the shell.
            if (!File.Exists(pgm))
            {
                throw new FileNotFoundException(pgm + " not found");
            }

            // On Windows, the runas verb with shell execute requests elevation; elsewhere sudo is
            // started with the program and its arguments joined into one argument string.
            var startinfo = CoreEnvironment.IsWindows ?
            new ProcessStartInfo()
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                Arguments = args,
                FileName = pgm,
                Verb = "runas"
            } : new ProcessStartInfo("sudo", $"{pgm} {args}");

            try
            {
                Trace.WriteLine($"run elevated {pgm} {args} in {startinfo.WorkingDirectory}");
                // If the process is being started as a user with administrative rights,
                // the User Account Control dialog will not appear and the process will start immediately.
                return Process.Start(startinfo);
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
                // Process.Start raises Win32Exception when the Windows elevation prompt is
                // declined; the exception is traced and rethrown.
                Trace.WriteLine($"user aborted: {win32Exception}");
                throw;
            }
        }

        public static int ExecProgram(string pgm, string args)
        {
            return ExecProgram(pgm, args, null);
        }

        public static int ExecProgram(string pgm, string args, bool console)
        {
            // With console set, each output line goes to Trace.
            return ExecProgram(pgm, args, console ? s => Trace.WriteLine(s) : null);
        }

        /// <summary>
        /// as in ffmpeg, the output redirect will see output from stderr as well.
        /// output to console: see https://stackoverflow.com/questions/47482803/how-to-display-command-line-output-from-running-a-batch-in-c-sharp
        /// </summary>
        public static int ExecProgram(string pgm, string args, Action<string> outputaction, Action<ProcessStartInfo> editstartinfo)
        {
            // Blocks until the child exits; any output capture runs through the handlers that
            // RunProgram attached.
            var process = RunProgram(pgm, args, outputaction, editstartinfo, false);
            process.WaitForExit();
            return process.ExitCode;
        }

        public static int ExecProgram(string pgm, string args, Action<string> outputaction)
        {
            return ExecProgram(pgm, args, outputaction, null);
        }

        public static Process RunProgram(string pgm, string args, bool fromService = false)
        {
            return RunProgram(pgm, args, null, null, fromService);
        }

        public static Process RunProgram(string pgm, string args, Action<string> outputaction)
        {
            return RunProgram(pgm, args, outputaction, null, false);
        }

        /// <summary>
        /// redirect also gives output from stderr, outputaction will be started only in this case.
        /// WindowsStyle = ProcessWindowStyle.Normal, UseShellExecute = true;
        /// </summary>
        public static Process RunProgram(string pgm, string args, Action<string> outputAction, Action<ProcessStartInfo> editStartInfo, bool fromService = false)
        {
            // Throws when pgm is not an existing file, so a command found only through PATH is not
            // accepted.
            if (!File.Exists(pgm))
            {
                throw new Exception(pgm + " missing");
            }

            var process = new Process();
            var startInfo = process.StartInfo;

            startInfo.FileName = pgm;
            startInfo.Arguments = args;

            if (fromService)
            {
                // When called from a service, no window is created and the program starts directly
                // instead of through the shell.
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
            }
            else
            {
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
            }

            if (editStartInfo != null)
            {
                // Runs after the defaults above, so it can override them, but before output
                // capture, which then forces UseShellExecute off and redirection on whatever this
                // callback set.
                editStartInfo(startInfo);
            }

            if (outputAction != null)
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                // One handler serves both stdout and stderr, so lines from the two streams reach
                // outputAction interleaved and possibly on different threads; a null Data marks
                // the end of a stream and is not passed on.
                DataReceivedEventHandler eventhandler = (sender, eventargs) =>
                {
                    string s = eventargs.Data;
                    if (s != null)
                    {
                        outputAction(s);
                    }
                };
                process.OutputDataReceived += eventhandler;
                process.ErrorDataReceived += eventhandler;
            }

            // uuups, you must start the process before calling WaitForExit
            process.Start();

            if (outputAction != null)
            {
                // Asynchronous reading can begin only after Start, and it must begin for the data
                // events to fire.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            // The caller owns the returned Process and decides whether to wait for it.
            return process;
        }

        public const string UpdaterSuffix = ".Updater";

        public static string UpdaterProgramPath
        {
            get
            {
                var exepath = Tools.ExePath;
                var path = IO.GetDirectoryName(exepath);
                var name = Path.GetFileNameWithoutExtension(exepath);
                var ext = Path.GetExtension(exepath);
                // App.exe in /opt/app gives /opt/app/App.Updater.exe.
                return Path.Combine(path, name + UpdaterSuffix + ext);
            }
        }

        public static void MessageBeepError()
        {
            MessageBeep(MessageBeepType.Error);
        }

        public static System.Threading.Thread StartBackgroundThread(string name, System.Action action)
        {
            // A background thread does not keep the process alive once all foreground threads have
            // ended.
            var thread = new System.Threading.Thread(action.Invoke)
            {
                IsBackground = true,
                Name = name
            };
            thread.Start();
            return thread;
        }

        public static void HideConsole()
        {
            ShowConsole(false);
        }

        public static void ShowConsole(bool show = true)
        {
            var hWnd = WinApi.GetConsoleWindow();

            // A zero handle means there is no console window, and nothing changes.
            if (hWnd != IntPtr.Zero)
            {
                WinApi.SetWindowVisible(hWnd, show);
            }
        }

        public static void HideConsoleWindow()
        {
            var proc = Process.GetCurrentProcess();
            // Name plus process id, e.g. App#1234, gives the console a title that other windows
            // are unlikely to share, so the search by title finds this one.
            HideConsoleWindow(proc.ProcessName + "#" + proc.Id);
        }

        public static void HideConsoleWindow(string name)
        {
            try
            {
                System.Console.Title = name;
                SetConsoleWindowVisibility(false, name);
            }
            catch (Exception error)
            {
                // Setting Console.Title throws when the process has no console; that exception is
                // caught here.
                Trace.WriteLine($"error setting console title/visibility. application type set to console? {error}");
            }
        }

        public static void SetConsoleWindowVisibility(bool visible, string title)
        {
            //find window, switch window visibility via win32
            var hWnd = WinApi.FindWindow(null, title);
            // Nothing happens when no window with that exact title is found.
            if (hWnd != IntPtr.Zero)
            {
                WinApi.SetWindowVisible(hWnd, visible);
            }
        }

        public static void OpenInFileManager(string path)
        {
            ShowSelectedInExplorer.FileOrFolder(path, false);
        }

        public static DateTime CheckedLastDate
        {
            get
            {
                // Only files directly inside these folders count; subfolders are not scanned.
                var paths = new string[]{
                // most recently opened documents
                Environment.GetFolderPath(Environment.SpecialFolder.Recent),
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
                return GetLastFileDate(paths);
            }
        }

        private static DateTime GetLastFileDate(params string[] paths)
        {
            // Because the search starts at the current UTC time, only write times later than now
            // can raise the result, so it is never earlier than the moment of the call.
            var max = DateTime.UtcNow; // last file write
            foreach (string path in paths)
            {
                // Folders that do not exist are skipped.
                if (Directory.Exists(path))
                {
                    var files = Directory.GetFiles(path);
                    foreach (var f in files)
                    {
                        var d = File.GetLastWriteTimeUtc(f);
                        if (d > max)
                        {
                            max = d;
                        }
                    }
                }
            }
            return max;
        }

        public static string GetMD5Hash(byte[] bytes)
        {
            // MD5 gives 16 bytes, so the result is 32 uppercase hex digits with no spaces.
            return ByteArrayToHexString(System.Security.Cryptography.MD5.Create().ComputeHash(bytes));
        }

        /// <summary>
        /// A call with a single string argument binds to this file overload, not to the text
        /// overload below, because C# prefers the candidate that needs no default arguments; for
        /// text, use GetMD5HashForText or pass len.
        /// </summary>
        public static string GetMD5Hash(string path)
        {
            // FileShare.Read lets other readers keep the file open while it is hashed.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return ByteArrayToHexString(System.Security.Cryptography.MD5.Create().ComputeHash(stream));
        }

        public static string GetMD5HashForText(string text)
        {
            // The text is hashed as UTF-8.
            return ByteArrayToHexString(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Maps each of the first len hash bytes to one character of charSet by remainder, e.g.
        /// with the default 22-character set, byte 200 gives 200 % 22 = 2, which is 'C'.
        /// </summary>
        public static string GetMD5Hash(string text, int len = 0, string charSet = CharSet)
        {
            byte[] bytes = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
            if (len == 0)
            {
                // 0 means one character per hash byte, 16 in all; a len above 16 reads past the
                // hash and throws.
                len = bytes.Length;
            }
            int charSetLen = charSet.Length;
            var sb = new StringBuilder(len);
            for (int i = 0; i < len; i++)
            {
                char code = charSet[bytes[i] % charSetLen];
                sb.Append(code);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 22 characters; since 256 = 22 × 11 + 14, the first 14 characters are each reached by 12
        /// byte values and the last 8 by 11.
        /// </summary>
        private const string CharSet = "ABCFHKLNRSTUWX23456789";

        public static string GetAppRelativePath(string relPath, bool create = true)
        {
            // Resolved against the executable's directory, not the current directory.
            var fullDir = Path.GetFullPath(Path.Combine(ExeDirectory, relPath));

            if (create && !Directory.Exists(fullDir))
            {
                // try create full path, may throw
                Directory.CreateDirectory(fullDir);
            }

            return fullDir;
        }

        public static string GetEtcPath(string fileName)
        {
            // The etc directory is a sibling of the executable's directory and is created if
            // needed; only the directory is created, not fileName.
            return Path.Combine(GetAppRelativePath(Path.Combine("..", "etc")), fileName);
        }

    }
}
