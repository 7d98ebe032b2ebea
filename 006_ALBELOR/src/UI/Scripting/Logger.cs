/*
 * Appends tab-separated log lines to files that change every hour, under year, month and day
 * folders of a base directory. Events go to a ".txt" file and errors to a ".err" file with the
 * same name. Each line starts with the time and the first letter of its event.
 */
using System;
using System.IO;
using ALBELOR.UI.Manager;
using System.Reflection;
using System.Diagnostics.Tracing;

namespace ALBELOR.UI.Scripting {
	public class Logger : ILogger {
		public ISession Session;
		private string _LogPath;
		public string LogName {
			get { return _LogName; }
		}

		public string LogMessagePath {
			get { return _LogPath + ".txt"; }
		}

		public string LogErrorPath {
			get { return _LogPath + ".err"; }
		}

		public const string Separator = "\t";
		private string _BasePath;
		private string _Suffix;

		public Logger(string basepath)
			: this(basepath, string.Empty) {
		}

		/// <summary>
		/// A relative base path is resolved against Tools.FindFullPath(""). The directory is
		/// created, and Restart opens the first log at once.
		/// </summary>
		public Logger(string basepath, string suffix) {
			this._BasePath = basepath;
			this._Suffix = suffix;
			if (!Path.IsPathRooted(_BasePath)) {
				var root = Sys.Tools.FindFullPath(string.Empty);
				this._BasePath = Path.Combine(root, _BasePath);
			}
			Directory.CreateDirectory(_BasePath);
			Restart();
		}

		private string _LogName = string.Empty;

		/// <summary>
		/// On the first call _LogName is empty, so a new log always starts. The name uses
		/// backslashes as folder separators.
		/// </summary>
		public void Restart() {
			var name = DateTime.Now.ToString("yyyyMMddHHmmss");
			name = name.Substring(0, 4) + @"\" + name.Substring(0, 6) + @"\" + name.Substring(0, 8) + @"\" + name;

			// The first 31 characters reach to the hour, 2024\202405\20240501\2024050113, so any
			// restart within the same hour keeps the current log.
			if (_LogName.StartsWith(name.Substring(0, 31))) {
				// same hour
				return;
			}
			// The suffix is added after the hour comparison, and that comparison only looks at the
			// leading characters, so a suffix does not affect it.
			if (!string.IsNullOrEmpty(_Suffix)) {
				name = name + "." + _Suffix;
			}
			_LogName = name;

			this._LogPath = Path.Combine(_BasePath, _LogName);
			// Writes a start line that records both assembly versions.
			var logStartMsg = "startlog\t\t" + name + "\t" + _LogName + "\t" + ALBELORVersion + "\t" + MainVersion;

			LogEvent(LogEvents.StartLog, logStartMsg);
		}

		private static void WriteToFile(string filepath, string text) {
			Sys.LogFile.WriteLine(filepath, text);
		}

		private static string CurrentTime {
			get {
				return DateTime.Now.ToString("HHmmss") + Separator;
			}
		}

		private static string GetLineHeader(LogEvents logevent) {
			// Only the first letter of the event name goes into the line, e.g. "134510\tE\t" for
			// Error.
			return CurrentTime + logevent.ToString().Substring(0, 1) + Separator;
		}

		public void LogError(string error) {
			var msg = GetLineHeader(LogEvents.Error) + error;
			WriteToFile(this.LogErrorPath, msg);
		}

		private static string AssemblyVersionText(Assembly asm) {
			return asm?.GetName().Version?.ToString();
		}

		private static string ALBELORVersion {
			get {
				var albelor = Assembly.GetExecutingAssembly();
				return AssemblyVersionText(albelor);
			}
		}

		/// <summary>
		/// GetEntryAssembly can return null, for example in an unmanaged host; the version text is
		/// then null.
		/// </summary>
		private static string MainVersion {
			get {
				var main = Assembly.GetEntryAssembly();
				if (main == null) {
					return null;
				}
				return AssemblyVersionText(main);
			}
		}

		public void LogEvent(LogEvents logevent, string msg) {
			var msgLine = GetLineHeader(logevent) + msg;
			WriteToFile(this.LogMessagePath, msgLine);
		}

	}
}
