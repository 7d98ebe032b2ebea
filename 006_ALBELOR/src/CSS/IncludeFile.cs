/*
 * A rule whose CSS comes from a file. The file is fetched through a static Cache keyed by path,
 * with ReadFile as its loader. Read errors are traced and give null.
 */
using System;
using System.Diagnostics;
using System.IO;
using ALBELOR.Sys;

namespace ALBELOR.CSS {
	public class IncludeFile : Rule {
		public readonly string FilePath;
		private bool _ThrowErrors;
		public bool ThrowErrors {
			get {
				return _ThrowErrors;
			}
		}
		public IncludeFile(string path, bool throwErrors = true): base() {
			FilePath = path;
			_ThrowErrors = throwErrors;
		}
		public override string ToString() {
			return "include[" + FilePath + "]";
		}

		static string ReadFile(string filePath) {
			try {
				return File.ReadAllText(filePath);
			} catch (Exception ex) {
				Trace.WriteLine("error loading include file " + filePath + ": " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Null content throws only when ThrowErrors is set; otherwise Code is null.
		/// </summary>
		public string Code => Cache[FilePath] ?? (_ThrowErrors ? throw new Exception("cannot find content for include file " + FilePath) : null);
		static Cache<string, string> Cache = new Cache<string, string>(ReadFile);
	}
}
