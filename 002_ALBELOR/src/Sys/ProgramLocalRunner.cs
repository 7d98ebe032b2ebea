using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ALBELOR.Sys;

public class ProgramLocalRunner {
	public static Uri GetApplicationUri() {
		return new Uri(Tools.ExePath);
	}

	/// <summary>
	/// Returns true when a local copy was started, false when the program should keep running from
	/// where it is.
	/// </summary>
	public static bool RunLocal(string[] args) {
		//make a local copy of a network based app and run it

		var uri = GetApplicationUri();
		if (!uri.IsUnc) return false;

		DebugOutputManager.DebugToConsole();

		//set UNC path as secure
		AddProgramToIntranetZone();

		//restart application from %localappdata%
		if (args.Any(a => String.Compare("norunlocal", a, true) == 0)) {
			Trace.WriteLine("norunlocal");
			return false;
		}

		var exe_path = uri.OriginalString;
		var configPath = exe_path + ".config";
		var dir_path = Path.GetDirectoryName(exe_path);
		var appdata_path = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
		// Hashing the source directory gives each share path its own local folder, so same-named
		// apps from different shares do not collide.
		var hash = Tools.GetMD5Hash(Encoding.UTF8.GetBytes(dir_path));
		var localcopy = Path.Combine(appdata_path, Path.GetFileName(dir_path) + "." + hash);

		FileTools.Copy(dir_path, localcopy, (from, to) => {
			if (Path.GetFileName(from).StartsWith(".")) return null;
			// The config is written separately below with gcServer removed instead of being copied
			// as is.
			if (from == configPath) return null;

			Trace.WriteLine("copy " + from + " => " + to);
			return to;
		}, FileTools.Mode.OnlyChanged | FileTools.Mode.Recursive);

		if (File.Exists(configPath)) {
			var localconfigPath = Path.Combine(localcopy, Path.GetFileName(configPath));
			RemoveServerGCFromAppConfig(configPath, localconfigPath);
		}

		var localexe = Path.Combine(localcopy, Path.GetFileName(exe_path));
		var args_string = String.Join(" ", args.Select(AppArguments.QuotedArg));
		Trace.WriteLine("start " + localexe + " " + args_string);
		Tools.RunProgram(localexe, args_string, false);

		return true;
	}

	//It's required to set UNC-Path as secure when app executed from remote location. http://msdn.microsoft.com/en-us/library/ms172481.aspx
	//Otherwise SecurityException is thrown when remote exe file start.
	public static void AddProgramToIntranetZone() {
		try {
			var uri = GetApplicationUri();
			if (!uri.IsUnc) return;

			var remote_exe_path = uri.AbsoluteUri;
			// Cuts the path off the URI, leaving only scheme and server for the zone entry.
			remote_exe_path = remote_exe_path[..^uri.AbsolutePath.Length];
			using SecurityZoneMapping szm = new SecurityZoneMapping();
			if (szm.Add(SecurityZoneMapping.Zones.URLZONE_INTRANET, remote_exe_path, true)) {
				Trace.WriteLine("securityzone intranet added " + remote_exe_path);
			}
		}
		catch (Exception ex) {
			Trace.WriteLine(ex.ToString());
		}
	}

	/// <summary>
	/// Rewrites only when content differs, so unchanged configs keep their timestamp and are not
	/// copied again; errors are printed, not thrown.
	/// </summary>
	public static void RemoveServerGCFromAppConfig(string sourceConfigFile, string destConfigFile = null) {
		try {
			if (destConfigFile == null) destConfigFile = sourceConfigFile;
			var xmlBytes = GetGCStrippedConfigFileBytes(sourceConfigFile);
			if (File.Exists(destConfigFile)) {
				//read existing output file and compare it with the input
				//write out only when stripped app config file differs from the destconfigfile
				var destBytes = File.ReadAllBytes(destConfigFile);
				if (!BytesDiffer(xmlBytes, destBytes)) {
					return;
				}
			}
			Trace.WriteLine("writing appconfig without gcserver to " + destConfigFile);
			File.WriteAllBytes(destConfigFile, xmlBytes);
		}
		catch (Exception ex) {
			Console.WriteLine("error removing gcserver from appconfig: " + ex.Message);
		}
	}

	private static byte[]? GetGCStrippedConfigFileBytes(string sourceConfigFile) {
		var doc = new XmlDocument();
		doc.Load(sourceConfigFile);

		// ToList snapshots the live node list first, since removing nodes while iterating it would
		// skip entries.
		foreach (var x in doc.GetElementsByTagName("gcServer").Cast<XmlNode>().ToList()) {
			x.ParentNode!.RemoveChild(x);
		}
		var ms = new MemoryStream();
		doc.Save(ms);
		return ms.ToArray();
	}

	/// <summary>
	/// Null or different lengths count as different; otherwise bytes from start on are compared.
	/// </summary>
	private static bool BytesDiffer(byte[]? bytes1, byte[]? bytes2, int start = 0) {
		if (bytes1 == null || bytes2 == null) return true;
		if (bytes1.Length != bytes2.Length) return true;
		if (start >= bytes1.Length) return false;
		for (int i = start; i < bytes1.Length; i++) {
			if (bytes1[i] != bytes2[i]) return true;
		}
		return false;
	}
}
