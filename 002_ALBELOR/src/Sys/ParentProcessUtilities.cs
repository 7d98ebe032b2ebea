using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ALBELOR.Sys;

/// <summary>
/// Layout is passed by ref to NtQueryInformationProcess with its marshalled size, so field order
/// and count must stay as they are.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ParentProcessUtilities {
	// These members must match PROCESS_BASIC_INFORMATION
	internal nint Reserved1;
	internal nint PebBaseAddress;
	internal nint Reserved2_0;
	internal nint Reserved2_1;
	internal nint UniqueProcessId;
	internal nint InheritedFromUniqueProcessId;

	[DllImport("ntdll.dll")]
	private static extern int NtQueryInformationProcess(nint processHandle, int processInformationClass, ref ParentProcessUtilities processInformation, int processInformationLength, out int returnLength);

	/// <summary>
	/// Gets the parent process of PROCESS.
	/// </summary>
	/// <returns>An instance of the Process class.</returns>
	public static Process? GetParentProcess(Process? process = null) {
		process ??= Process.GetCurrentProcess();

		try {
			// Failures such as access denied on Handle are logged and reported as null rather than
			// thrown.
			return GetParentProcess(process.Handle);
		}
		catch (Exception e) {
			Trace.WriteLine($"cannot get parent process for #{process.Id}: {e.Message}");
			return null;
		}
	}

	public static Process? GetParentProcess(int id) {
		// Throws ArgumentException if no process has this id, since it is outside the try.
		return GetParentProcess(Process.GetProcessById(id));
	}

	public static Process? GetParentProcess(nint handle) {
		var pbi = new ParentProcessUtilities();
		// Information class 0 fills the basic-information layout; a nonzero status is an NTSTATUS
		// and is thrown.
		int returnLength, status = NtQueryInformationProcess(handle, 0, ref pbi, System.Runtime.InteropServices.Marshal.SizeOf(pbi), out returnLength);
		if (status != 0)
			throw new System.ComponentModel.Win32Exception(status);

		// The parent id may already have exited or been reused by another process; a missing id
		// returns null.
		try {
			return Process.GetProcessById((int)pbi.InheritedFromUniqueProcessId);
		}
		catch (ArgumentException) {
			// not found
			return null;
		}
	}
}
