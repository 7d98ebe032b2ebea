/*
 * Holds one application's process-wide state in static fields: command-line arguments merged with
 * settings files, timeouts, debug switches and the run flag, all read directly by the rest of the
 * program. ArgumentOrSetting is the single lookup path, and a command-line argument always wins
 * over a setting. The protected helpers LoadConfigurations, HandleSystemArguments and
 * WaitForConsole cover startup and read Arguments, so it must be assigned before they run.
 * WaitForConsole blocks until StopRunning, Quit or the console ends it. Further helpers resolve
 * CSS and application-relative paths, route trace output to dated log files and run hot reload
 * across live web sessions.
 */
using ALBELOR.Net;
using ALBELOR.Sys;
using ALBELOR.UI.Web;
using ALBELOR.MQ;
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Tracing;
using ALBELOR.CSS;

namespace ALBELOR.UI.Manager {
	#region Application
	/// <summary>
	/// Only one instance may exist per process, because the constructor claims BaseInstance, while
	/// nearly all members are static and shared by every caller.
	/// </summary>
	public abstract class Application {
		/// <summary>
		/// Set by the constructor; a second construction throws instead of replacing it.
		/// </summary>
		internal static Application BaseInstance;
		public static IMessageBus Bus;
		public static AppArguments Arguments;
		public static AppSettings Settings;
		public static int PingInterval = 45;
		public static int CommandTimeout = 2000; // ms; 0: infinite; time for command processing
		public static int SessionTimeOut = 0; // sek
		public static int LinkTimeOut = 300; // sek; 0: infinite
		public static int PollTimeOut = 60; // sek;   
		public static bool WarnAboutMissingSettings = true;
		/// <summary>
		/// Starts at -1 and is only changed through SetLogCommandTime, which also traces the old
		/// and new values.
		/// </summary>
		internal static int LogCommandTime = -1;
		public static string LastErrorMessage = null;
		public static DateTime LastErrorDate;
		public static bool Halted = false;

		protected static Service _Service;

		public static bool DebugClient = false;
		public static int BreakOnEncodingTimeLimit = 0;
		private static bool _IsDebug = false;
		public static bool DebugService = false;
		public static string ConnectToServer = null;
		public static string CommandLineCommand = null;
		public static bool DynamicCommandDebug = false;
		public static bool UsePredefinedStyles = false;
		public static bool SingleApp = false;

		/// <summary>
		/// Runs Core.Init once, before the first access to any static member or the first
		/// construction.
		/// </summary>
		static Application() {
			ALBELOR.Sys.Core.Init();
		}

		public Application() {
			if(BaseInstance != null) {
				throw new Exception("only one instance of application allowed");
			}
			BaseInstance = this;
		}

		/// <summary>
		/// A null argument falls through to Settings. If Settings is still null, because
		/// LoadConfigurations has not run, the warning is traced only once and null is returned.
		/// </summary>
		public static string ArgumentOrSetting(string name) {
			string val = Arguments[name];
			if(val == null) {
				if(Settings != null) {
					val = Settings[name];
				} else {
					if(WarnAboutMissingSettings) {
						Trace.WriteLine("missing settings in app looking for " + name);
						WarnAboutMissingSettings = false;
					}
				}
			}
			return val;
		}

		/// <summary>
		/// Returns the value of the first name that is present. An empty string counts as present
		/// and stops the search; a null or empty list gives null.
		/// </summary>
		public static string ArgumentOrSetting(IEnumerable<string> names) {
			if(names != null) {
				foreach(var name in names) {
					string val = ArgumentOrSetting(name);
					if(val != null) {
						return val;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A missing or non-numeric value both give defaultval.
		/// </summary>
		public static int ArgumentOrSetting(string name, int defaultval) {
			int value;
			if(!int.TryParse(ArgumentOrSetting(name), out value)) {
				return defaultval;
			}
			return value;
		}

		/// <summary>
		/// An empty value is read as a bare flag and gives true. Other text goes through
		/// bool.TryParse, which leaves r false on failure, so "True" gives true while "yes" or "1"
		/// give false.
		/// </summary>
		public static bool ArgumentOrSetting(IEnumerable<string> names, bool defaultval) {
			string s = ArgumentOrSetting(names);
			if(s == null) {
				return defaultval;
			}
			if(s.Length == 0) {
				return true;
			}
			bool r;
			bool.TryParse(s.ToLower(), out r);
			return r;
		}

		public static bool ArgumentOrSetting(string name, bool defaultval) {
			return ArgumentOrSetting(new string[] { name }, defaultval);
		}
		/// <summary>
		/// int.TryParse sets its out argument to 0 on failure, so a non-empty value that does not
		/// parse returns 0 rather than defaultval; the single-name int overload above keeps
		/// defaultval in that case.
		/// </summary>
		public static int ArgumentOrSetting(IEnumerable<string> names, int defaultval) {
			var val = ArgumentOrSetting(names);
			if(!string.IsNullOrEmpty(val)) {
				int.TryParse(val, out defaultval);
			}
			return defaultval;
		}

		public static uint ArgumentOrSetting(string name, uint defaultval) {
			return ArgumentOrSetting(new string[] { name }, defaultval);
		}

		/// <summary>
		/// As with the int list overload, text that does not parse gives 0 because TryParse
		/// overwrites defaultval.
		/// </summary>
		public static uint ArgumentOrSetting(IEnumerable<string> names, uint defaultval) {
			var val = ArgumentOrSetting(names);
			if(!string.IsNullOrEmpty(val)) {
				uint.TryParse(val, out defaultval);
			}
			return defaultval;
		}

		public static decimal ArgumentOrSetting(string name, decimal defaultval) {
			return ArgumentOrSetting(new string[] { name }, defaultval);
		}
		/// <summary>
		/// Text that does not parse gives 0 because decimal.TryParse overwrites defaultval.
		/// </summary>
		public static decimal ArgumentOrSetting(IEnumerable<string> names, decimal defaultval) {
			var val = ArgumentOrSetting(names);
			if(!string.IsNullOrEmpty(val)) {
				decimal.TryParse(val, out defaultval);
			}
			return defaultval;
		}

		public static DateTime ArgumentOrSetting(string name, DateTime defaultval) {
			return ArgumentOrSetting(new string[] { name }, defaultval);
		}

		/// <summary>
		/// Text that does not parse gives DateTime.MinValue because TryParse overwrites defaultval;
		/// the format follows the current culture.
		/// </summary>
		public static DateTime ArgumentOrSetting(IEnumerable<string> names, DateTime defaultval) {
			var val = ArgumentOrSetting(names);
			if(!string.IsNullOrEmpty(val)) {
				DateTime.TryParse(val, out defaultval);
			}
			return defaultval;
		}

		public static string ArgumentOrSetting(string name, string defaultval) {
			return ArgumentOrSetting(new string[] { name }, defaultval);
		}

		/// <summary>
		/// Unlike the plain lookup, an empty value here is treated as missing and gives defaultval.
		/// </summary>
		public static string ArgumentOrSetting(IEnumerable<string> names, string defaultval) {
			var val = ArgumentOrSetting(names);
			if(!string.IsNullOrEmpty(val)) {
				defaultval = val;
			}
			return defaultval;
		}

		/// <summary>
		/// Virtual so that a subclass can serve its own root page; the base delegates to
		/// HTMLAdapter.
		/// </summary>
		public virtual string GetRootPage(string userAgent, string language, string machineid) {
			return HTMLAdapter.GetRootPage(userAgent, language, machineid);
		}

		public static string ExePath { get { return Tools.ExePath; } }
		public static string ExeDirectory { get { return Tools.ExeDirectory; } }

		internal static void SetLogCommandTime(int time) {
			Trace.WriteLine($"set logcommandtime from {LogCommandTime} ms to {time} ms");
			LogCommandTime = time;
		}

		/// <summary>
		/// Keeps the last message and its time for later queries, then writes to the service log
		/// when a service is attached, or to the console otherwise.
		/// </summary>
		public static void LogError(string msg) {
			LastErrorMessage = msg;
			LastErrorDate = DateTime.Now;

			Trace.Write("*** application error: ");
			Trace.WriteLine(msg);
			if(_Service != null) {
				_Service.LogError(msg);
			} else {
				Console.WriteLine(msg);
			}
		}

		public static void LogInfo(string msg) {
			Trace.WriteLine(msg);
			_Service?.LogInfo(msg);
		}

		public Service Service {
			get { return _Service; }
			set { _Service = value; }
		}

		public static bool IsRelease {
			get { return !IsDebug; }
		}

		public static bool IsDebug {
			get { return _IsDebug; }
			set { _IsDebug = value; }
		}

		/// <summary>
		/// Only one redirection applies; debugtoconsole wins when both arguments are given.
		/// </summary>
		protected static void HandleOutputArgs() {
			if(Arguments.Exists("debugtoconsole")) {
				DebugOutputManager.DebugToConsole();
			} else if(Arguments.Exists("debugtoerror")) {
				DebugOutputManager.DebugToError();
			}
		}

		public static bool IsClientOnly {
			get { return !IsService; }
		}

		/// <summary>
		/// DebugService lets a normally started process take the service-only paths, such as
		/// loading serviceconfig.
		/// </summary>
		public static bool IsService {
			get {
				return (DebugService || ServiceManager.RunningAsService);
			}
		}

		/// <summary>
		/// UseStyles is the inverse view of UsePredefinedStyles; both always read and write the
		/// same field.
		/// </summary>
		public static bool UseStyles { get { return !UsePredefinedStyles; } set { UsePredefinedStyles = !value; } }
		/// <summary>
		/// Records relative file names already looked up, so each stylesheet location is traced at
		/// most once.
		/// </summary>
		static HashSet<string> TriedCSSFileNames = new HashSet<string>();
		/// <summary>
		/// Looks first in the host's subfolder of CSSPath, then in CSSPath itself. The extra lookup
		/// and the trace happen only in debug builds with predefined styles, and the trace fires on
		/// the first lookup of a name that finds a file.
		/// </summary>
		internal static string GetCSSFilePath(string hostName, string relativeFilePath) {
			string path = GetCSSBasedFilePathForHostAndFileName(hostName, relativeFilePath);
			if(IsDebug && UsePredefinedStyles) {
				var isCSSFileName = relativeFilePath.EndsWith(".css", StringComparison.OrdinalIgnoreCase);
				if(path == null && isCSSFileName) {
					path = GetCSSBasedFilePathForHostAndFileName("", relativeFilePath);
				}
				var isFirtTry = TriedCSSFileNames.Add(relativeFilePath);
				if(path != null) {
					if(isFirtTry) {
						Trace.WriteLine("found stylesheet part in " + path);
					}
				}
			}
			return path;
		}
		/// <summary>
		/// For host "myhost" and "site.css" this tries CSSPath/myhost/site.css, then
		/// CSSPath/site.css. An empty host skips the first step, and null means neither exists.
		/// </summary>
		protected static string GetCSSBasedFilePathForHostAndFileName(string hostName, string fileName) {
			string path = string.IsNullOrEmpty(hostName) ? null : GetExistingCSSFilePath(Path.Combine(hostName, fileName));
			if(path == null) {
				path = GetExistingCSSFilePath(fileName);
			}
			return path;
		}


		#region Running
		/// <summary>
		/// Cleared once by StopRunning and never set back, so a stopped application cannot resume
		/// its wait loop.
		/// </summary>
		static bool _Running = true;
		static readonly object _RunLockObject = new object();

		/// <summary>
		/// The unlocked check is a fast exit; the flag is tested again under the lock so that only
		/// one caller clears it and pulses the waiting thread.
		/// </summary>
		public static void StopRunning() {
			if(!_Running) {
				return;
			}
			Trace.WriteLine("Application.StopRunning");
			lock(_RunLockObject) {
				if(_Running) {
					_Running = false;
					Monitor.Pulse(_RunLockObject);
				}
			}
		}

		/// <summary>
		/// A hosted service is stopped through ServiceManager; without one, Quit stops the web
		/// server and the wait loop.
		/// </summary>
		internal void StopAppOrService() {
			if(_Service != null) {
				ServiceManager.Stop();
			} else {
				Quit();
			}
		}

		const int MessagePumpTimeOut = 5 * 1000;
		/// <summary>
		/// Blocks the calling thread until the platform's way of ending the console is used. On
		/// macOS it waits on a private object that nothing pulses, so only process termination ends
		/// it. On Linux it waits for a termination signal. Elsewhere it waits for Enter.
		/// </summary>
		public static void WaitForConsole() {
			if(CoreEnvironment.IsMac) {
				System.Console.WriteLine("press ctrl-c to stop running application");
				var thisKeyWillBeLockedUntilProcessEnds = new Object();
				lock(thisKeyWillBeLockedUntilProcessEnds) {
					Monitor.Wait(thisKeyWillBeLockedUntilProcessEnds);
				}
			} else if(CoreEnvironment.IsLinux) {
				System.Console.WriteLine("press ctrl-c to stop running application");
				CoreEnvironment.WaitForUnixTerminationSignal();
			} else {
				// Console close events are routed to DoConsoleExit, so ConsoleExit handlers also
				// run when the window is closed rather than left through Enter.
				ConsoleHelper.ConsoleExit += DoConsoleExit;
				System.Console.WriteLine("press enter to stop running application");
				lock(_RunLockObject) {
					if(CoreEnvironment.IsWindows) {
						// start reading console input without locking .NET
						ThreadPool.QueueUserWorkItem((_) => {
							var stream = System.Console.OpenStandardInput(1);
							if(stream == Stream.Null) {
								// OpenStandardInput returns Stream.Null when the process has no
								// console. The exception is thrown on the pool thread, not on the
								// waiting thread.
								throw new Exception("project type has to be console application to wait for console");
							}
							System.Console.ReadLine();
							StopRunning();
						});

						MessagePump.Start();
						// Monitor.Wait releases the lock so StopRunning can take it and pulse. A
						// pulse makes Wait return true and ends the loop; after a 5 s timeout the
						// loop tests _Running again, which also covers a stop that happened before
						// the wait began.
						do {
						} while(_Running && !Monitor.Wait(_RunLockObject, MessagePumpTimeOut));
						MessagePump.Stop();
					} else {
						System.Console.ReadLine();
					}
				}
			}
			// Reached after Enter, a signal or StopRunning, and ConsoleExit is raised on this path
			// too.
			System.Console.WriteLine("console terminated");
			DoConsoleExit();
		}

		public static event EventHandler ConsoleExit;
		/// <summary>
		/// Handler exceptions are traced and swallowed, so exit continues whatever a subscriber
		/// does.
		/// </summary>
		private static void DoConsoleExit() {
			try {
				ConsoleExit?.Invoke(null, null);
			} catch(Exception ex) {
				Trace.WriteLine("error on console exit: " + ex);
			}
		}
		#endregion



		protected static void AddProgramToIntranetZone() {
			ProgramLocalRunner.AddProgramToIntranetZone();
		}

		#region DebugOutput
		private static TraceListener DebugToListener;

		/// <summary>
		/// Any current file listener is always removed first, so a null path only stops file
		/// logging. The lock on the type serializes concurrent calls.
		/// </summary>
		public static void LogDebugTo(string logPath) {
			lock(typeof(Application)) {
				try {
					DateTimeTextWriterTraceListener.RemoveListener(ref DebugToListener);
					if (logPath == null) {
						return;
					}
					if(!Directory.Exists(logPath)) {
						Directory.CreateDirectory(logPath);
					}
					// Set before the listener is created, so the final error location points at
					// this directory even when every attempt below fails.
					AppExceptionHandler.FinalErrorMessageLocation = logPath;
					const int tryCount = 10;
					int remainingTries = tryCount;
					// Up to 10 attempts 500 ms apart. Each one rebuilds the name from the current
					// time to the second, so a later attempt may get a new name or find the same
					// one free.
					while(remainingTries-- > 0) {
						string outputlogname = Path.Combine(logPath, DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
						try {
							DebugToListener = DateTimeTextWriterTraceListener.AddDebugListener(outputlogname);
							Trace.WriteLine("log " + outputlogname);
							break;
						} catch(Exception ex) {
							Trace.WriteLine($"exception starting to log to {outputlogname}: {ex.Message}");
							Thread.Sleep(500);
						}
					}
				} catch(Exception ex) {
					Trace.WriteLine($"error creating logfile in {logPath}{Environment.NewLine}{ex}");
				}
			} // lock Application
		}
		#endregion

		#region Server
		/// <summary>
		/// While null, every CSS file lookup returns null.
		/// </summary>
		public static string CSSPath;
		/// <summary>
		/// Returns the full path of an existing file under CSSPath and null when it is missing. It
		/// throws when the resolved path leaves CSSPath.
		/// </summary>
		public static string GetExistingCSSFilePath(string relFilePath) {
			if(CSSPath == null) {
				return null;
			}
			var fileName = Path.GetFullPath(Path.Combine(CSSPath, relFilePath));
			// Rejects relative paths such as "..\x" that resolve outside CSSPath. The comparison
			// is by prefix ending in a directory separator and is case-sensitive.
			var cssBase = CSSPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if(!fileName.StartsWith(cssBase)) {
				throw new Exception($"{fileName} for {relFilePath} outside of base css path {CSSPath}");
			}
			if(!File.Exists(fileName)) {
				return null;
			} else {
				return fileName;
			}
		}

		private static readonly HashSet<string> DebugPathsSeenOnce = new HashSet<string>();
		/// <summary>
		/// Traces each path with its note only the first time; the set is locked because lookups
		/// can come from several threads.
		/// </summary>
		private static void DebugPathInfoOnce(string path, string info) {
			lock(DebugPathsSeenOnce) {
				if(DebugPathsSeenOnce.Add(path)) {
					Trace.WriteLine(path + info);
				}
			}
		}

		public static IEnumerable<string> GetApplicationRelativePaths(string path) {
			if(Path.IsPathRooted(path)) {
				yield return path;
				yield break;
			}
			string exeDir = ExeDirectory; // e.g. ..\scripts\sln\ALBELOR.UI.Server\runserver\bin\Debug\net7.0
			yield return Path.GetFullPath(Path.Combine(exeDir, "..", path));
			yield return Path.GetFullPath(Path.Combine(exeDir, path));
		}

		private static bool DirectoryExists(string path) {
			if(!Directory.Exists(path)) {
				DebugPathInfoOnce(path, ": no directory");
				return false;
			}
			return true;
		}
		private static bool FileExists(string path) {
			if(!File.Exists(path)) {
				DebugPathInfoOnce(path, ": no file");
				return false;
			}
			return true;
		}

		public static string GetDirectoryRelativeToApplication(string path) {
			// Gives the first candidate directory that exists, or null; each missing candidate is
			// traced once.
			return GetApplicationRelativePaths(path).FirstOrDefault(DirectoryExists);
		}
		/// <summary>
		/// With checkIfFileExists false no check is made, and the result is always the first
		/// candidate, the one under the parent directory.
		/// </summary>
		public static string GetFilePathRelativeToApplication(string path, bool checkIfFileExists = true) {
			return GetApplicationRelativePaths(path).FirstOrDefault((p) => !checkIfFileExists || FileExists(p));
		}

		public virtual Rule[] GetCSSRules(string path) {
			return null;
		}

		public Web.Server WebServer;
		public virtual void OnWebSocketRequest(HttpRequest request) {
		}

		/// <summary>
		/// Virtual so that a subclass can release its own resources; the base stops the web server
		/// before releasing the wait loop.
		/// </summary>
		public virtual void Quit() {
			if(WebServer != null) {
				WebServer.Stop();
			}
			StopRunning();
		}
		#endregion



		public static AppExceptionHandler AppExceptionHandler;

		/// <summary>
		/// A null name falls back to the exe name with ".config". If Tools.FindFullFile cannot find
		/// the file, the name is still passed on as given after a traced warning.
		/// </summary>
		public static AppSettings LoadConfig(string configFile) {
			if(configFile == null) {
				configFile = GetDefaultConfigFileName();
			}
			var fileName = Tools.FindFullFile(configFile);
			if(fileName == null) {
				Trace.WriteLine("warning: did not find " + configFile);
				fileName = configFile;
			} else {
				Trace.WriteLine("load config " + fileName);
			}
			return new AppSettings(fileName);
		}

		internal static void DebugInfo(string info) {
			if(IsDebug) {
				Trace.WriteLine(DateTime.Now.ToString() + " [" + Thread.CurrentThread.ManagedThreadId.ToString() + "] " + info);
			}
		}

		/// <summary>
		/// For ExePath ".../server.exe" this gives "server.config", with no directory.
		/// </summary>
		public static string GetDefaultConfigFileName() {
			return Path.GetFileNameWithoutExtension(ExePath) + ".config";
		}

		/// <summary>
		/// Unlike the bool ArgumentOrSetting overload, this goes through BoolVal, so "yes" or "1"
		/// count as true here.
		/// </summary>
		public static bool HasArgumentOrSetting(string argument) {
			return BoolVal(ArgumentOrSetting(argument));
		}

		/// <summary>
		/// The first name that is present decides, even when its value reads as false; later names
		/// are not consulted.
		/// </summary>
		public static bool HasArgumentOrSetting(IEnumerable<string> names) {
			if(names != null) {
				foreach(var name in names) {
					string val = ArgumentOrSetting(name);
					if(val != null) {
						return BoolVal(val);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Null gives false and empty gives true, as for a bare flag. "false" and "no" in any case,
		/// and exactly "0", give false; any other text gives true.
		/// </summary>
		private static bool BoolVal(string val) {
			if(val == null) {
				return false;
			}
			if(val == string.Empty) {
				return true;
			}
			if(string.Compare(val, "false", ignoreCase: true) == 0) {
				return false;
			}
			if(string.Compare(val, "no", ignoreCase: true) == 0) {
				return false;
			}
			if(val == "0") {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Flags, so one setting can allow both architectures, either as Any or as "x86, x64".
		/// </summary>
		[FlagsAttribute]
		public enum RequiredArchitectures {
			x86 = 1 << 0,
			x64 = 1 << 1,
			Any = x86 | x64,
		}
		/// <summary>
		/// Enum.Parse throws on a name it does not know, and a mismatch throws with the required
		/// value. Without the setting the current bitness is only traced.
		/// </summary>
		protected static void CheckArchitecture() {
			string required = ArgumentOrSetting("architecture");
			bool is64Bit = Tools.Is64Bit;
			bool correct = false;
			if(required != null) {
				RequiredArchitectures enumVal = RequiredArchitectures.Any;
				enumVal = (RequiredArchitectures)Enum.Parse(typeof(RequiredArchitectures), required, ignoreCase: true);
				if(is64Bit && (enumVal & RequiredArchitectures.x64) > 0) {
					correct = true;
				} else if(!is64Bit && (enumVal & RequiredArchitectures.x86) > 0) {
					correct = true;
				}
				if(!correct) {
					throw new Exception($"Required architecture: {enumVal}; please make sure to build/run the correct version");
				}
			} else {
				Trace.WriteLine(is64Bit ? "architecture 64 bit" : "architecture 32 bit");
			}
		}

		/// <summary>
		/// Returns true when already elevated, so the caller goes on. Otherwise it relaunches this
		/// exe elevated with the same command line and waits for it. It returns false when the
		/// child ends with code 0, and throws with a hex code otherwise.
		/// </summary>
		public static bool RunElevated() {
			if(Tools.IsElevated) {
				return true;
			}
			try {
				var exe = ExePath;
				var cmdLine = Arguments.CommandLine;
				Trace.WriteLine("run elevated and wait for termination: " + exe + " " + cmdLine);
				var prog = Tools.RunProgramElevated(exe, cmdLine);
				prog.WaitForExit();
				int ret = prog.ExitCode;
				if(ret != 0) {
					throw new Exception($"process finished with exit code {ret:X}");
				}
				// else: OK
			} catch(Exception ex) {
				Trace.WriteLine("error restarting as elevated program: " + ex.Message);
				throw;
			}
			return false;
		}

		internal enum Commands {
			InstallService,
			StartService,
			StopService,
			RestartService,
			RemoveService,
			DisableService,
			EnableService,
			InfoService,
			DisableLockScreen,
			EnableLockScreen,
			InstallShell,
			RemoveShell,
			InfoShell,
			SetUserTile,
			DisableTaskManager,
			EnableTaskManager,
			DisableLockWorkstation,
			EnableLockWorkstation,
			DisableChangePassword,
			EnableChangePassword,
			RunElevated,
			SetLogonBackground,
		}
		/// <summary>
		/// Only the part before '=' is matched, ignoring case, so "setusertile=x.png" gives
		/// SetUserTile. Unknown words are skipped. Enum.TryParse also accepts integer text, so a
		/// numeric argument maps to the member with that value.
		/// </summary>
		static IEnumerable<Commands> ParseCommands(string[] args) {
			foreach(var arg in args) {
				Commands command;
				if(Enum.TryParse(arg.Split('=')[0].Trim(), ignoreCase: true, out command)) {
					yield return command;
				}
			}
		}
		/// <summary>
		/// Only these commands force the elevated relaunch; the others run with the current rights.
		/// </summary>
		static bool CommandNeedsElevation(Commands cmd) {
			switch(cmd) {
				case Commands.InstallService:
				case Commands.RestartService: // stop=start
				case Commands.StartService:
				case Commands.RemoveService:
				case Commands.StopService:
				case Commands.DisableService:
				case Commands.EnableService: // enable=disable
				case Commands.SetLogonBackground:
				case Commands.RunElevated:
				case Commands.DisableLockScreen:
				case Commands.EnableLockScreen:
					return true;
				default:
					return false;
			}
		}
		/// <summary>
		/// Commands run one at a time; RestartService is a stop followed by a start. SetUserTile
		/// does nothing without a value, and the shell commands and RunElevated have no action
		/// here.
		/// </summary>
		internal static void ExecuteCommand(Commands cmd) {
			switch(cmd) {
				case Commands.InstallService:
					ServiceManager.Install();
					break;
				case Commands.DisableService:
					ServiceManager.Disable();
					break;
				case Commands.StopService:
					ServiceManager.Stop();
					break;
				case Commands.EnableService:
					ServiceManager.Enable();
					break;
				case Commands.StartService:
					ServiceManager.Start();
					break;
				case Commands.RestartService:
					ServiceManager.Stop();
					ServiceManager.Start();
					break;
				case Commands.RemoveService:
					ServiceManager.Remove();
					break;
				case Commands.InfoService:
					ServiceManager.Info();
					break;
				case Commands.DisableLockScreen:
					LogoffApi.DisableLockScreen(true);
					break;
				case Commands.EnableLockScreen:
					LogoffApi.DisableLockScreen(false);
					break;
				case Commands.SetUserTile:
					var path = Arguments["setusertile"];
					if(path != null) {
						LogoffApi.SetCurrentUserTile(path);
					}
					break;
				case Commands.DisableTaskManager:
					LogoffApi.DisableTaskManager(true);
					break;
				case Commands.EnableTaskManager:
					LogoffApi.DisableTaskManager(false);
					break;
				case Commands.DisableLockWorkstation:
					LogoffApi.DisableLockWorkstation(true);
					break;
				case Commands.EnableLockWorkstation:
					LogoffApi.DisableLockWorkstation(false);
					break;
				case Commands.DisableChangePassword:
					LogoffApi.DisableChangePassword(true);
					break;
				case Commands.EnableChangePassword:
					LogoffApi.DisableChangePassword(false);
					break;
				case Commands.SetLogonBackground:
					LogoffApi.SetBackground(Arguments[Commands.SetLogonBackground.ToString()]);
					break;
				case Commands.InstallShell:
				case Commands.RemoveShell:
				case Commands.InfoShell:
				case Commands.RunElevated:
					break;
			}
		}
		/// <summary>
		/// With any command that needs elevation and no elevation yet, the elevated child runs the
		/// whole command line, and this process returns true without running anything. Otherwise
		/// every parsed command runs in argument order, and the result tells whether any command
		/// was found.
		/// </summary>
		protected static bool HandleSystemArguments() { //! !!! *** no elevated restart after this gets executed
			Commands[] cmds = ParseCommands(Arguments.RawArguments).ToArray();
			if(cmds.Any((arg) => CommandNeedsElevation(arg))) {
				// do elevated restart first before executing extended arguments
				if(!RunElevated()) {
					return true;
				}
			}
			foreach(var cmd in cmds) {
				ExecuteCommand(cmd);
			}
			return cmds.Length > 0;
		}

		/// <summary>
		/// Yields "listen" first, then "listen1" to "listen9" in order, skipping missing or empty
		/// values; a gap such as a missing "listen2" does not stop the scan.
		/// </summary>
		protected static IEnumerable<string> GetListenArguments() {
			string listen = ArgumentOrSetting("listen");
			if(!string.IsNullOrEmpty(listen)) {
				yield return listen;
			}
			for(int i = 1; i <= 9; i++) {
				listen = ArgumentOrSetting("listen" + i);
				if(!string.IsNullOrEmpty(listen)) {
					yield return listen;
				}
			}
		}



		#region Config
		/// <summary>
		/// The key's value names another config file, which is merged into the current Settings; a
		/// missing or empty key changes nothing.
		/// </summary>
		private static void LoadAdditionalSettings(string configKey) {
			Trace.WriteLine("checking config key " + configKey);
			var configFile = Settings[configKey];
			if(!string.IsNullOrEmpty(configFile)) {
				var config = LoadConfig(configFile);
				Settings.Merge(config);
			}
		}
		/// <summary>
		/// The order matters because each step reads keys from the settings merged so far. The base
		/// file comes first, then the file named by its "config" key, then the service and client
		/// files. A ConnectToServer target loads clientconfig even in a service.
		/// </summary>
		protected static void LoadConfigurations() {
			Settings = LoadConfig(Arguments["config"]);

			LoadAdditionalSettings("config");

			if(IsService) {
				LoadAdditionalSettings("serviceconfig");
			}

			if(IsClientOnly || ConnectToServer != null) {
				LoadAdditionalSettings("clientconfig");
			}
		}
		#endregion

		#region Hot Reload
		public virtual void OnHotReload() {
			// The sessions are copied to an array first, so both passes see the same sessions even
			// if the list changes in between.
			var sessionList = WebServer?.SessionList.Values.OfType<SimpleSession>().ToArray();
			if (sessionList != null) {
				foreach (var session in sessionList) {
					session.OnPrepareHotReload();
				}
			}
			// All sessions are prepared before the CSS version changes and the caches are cleared,
			// and are told to reload only afterwards.
			HTMLAdapter.UpdateCSSVersion();
			Web.Server.ClearCaches();
			if (sessionList != null) {
				foreach (var session in sessionList) {
					session.OnHotReload();
				}
			}
		}
		#endregion
	}
	#endregion
}
