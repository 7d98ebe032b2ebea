/*
 * Runs an external program with fixed arguments and waits for it to exit. Unless it runs elevated,
 * it also keeps the program's standard output and error text, and HasErrors is true when the error
 * text is not blank.
 */
using System;
using System.Diagnostics;

namespace ALBELOR.Sys.DiskInfo
{
	public class ProcessStarter
	{
		public string Output { get; set; }
		public string Error { get; set; }
		public string BinPath { get; private set; }
		public string Arguments { get; private set; }
		public bool HasErrors { get { return !String.IsNullOrWhiteSpace (Error); } }

		public ProcessStarter (string bin, string args)
		{
			BinPath = bin;
			Arguments = args;
		}

		public void Run (bool admin = false)
		{
			Trace.WriteLine ("run "+BinPath+" "+Arguments);
			var process = new Process();
			process.StartInfo = new ProcessStartInfo
			{
				FileName = BinPath,
				Arguments = Arguments,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = false
			};

			// Elevation through the runas verb needs shell execution, which cannot redirect
			// streams, so elevated runs leave Output and Error unset.
			if(admin){
				process.StartInfo.Verb = "runas";
				process.StartInfo.UseShellExecute = true;
				process.StartInfo.RedirectStandardOutput = false;
				process.StartInfo.RedirectStandardError = false;
			}
			
			process.Start();

			if (!admin) {
			// Error is read asynchronously while output is drained, so neither full pipe can stall
			// the child.
			var errorTask = process.StandardError.ReadToEndAsync ();
			Output = process.StandardOutput.ReadToEnd ();
			Error = errorTask.Result;
			}

			process.WaitForExit();

			process.Close ();
		}

	}
}
