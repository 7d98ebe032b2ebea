/*
 * Declares managed copies of macOS Mach and BSD constants and structures so that results from
 * native host, sysctl and process-info calls can be read through interop. Each type follows the C
 * header named above it, and the order of its fields is what places each value at the right byte
 * offset when marshalled.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ALBELOR.Sys.Machine {
	/* /usr/include/mach/host_info.h */
public enum Flavor {
    HOST_LOAD_INFO = 1,
    HOST_VM_INFO = 2,
    HOST_CPU_LOAD_INFO = 3,
    HOST_VM_INFO64 = 4,
    HOST_EXTMOD_INFO64 = 5,
    HOST_EXPIRED_TASK_INFO = 6,
}

/* /usr/include/mach/host_info.h */
[StructLayout(LayoutKind.Sequential)]
public unsafe struct host_cpu_load_info {   // Defines the structure for the host_cpu_load_info
/// <summary>
/// Holds one tick counter per CPU state and is indexed by the CpuState values USER through NICE;
/// CPU_STATE_MAX equals the array length of 4.
/// </summary>
public fixed uint   cpu_ticks[4];
}

/* /usr/include/mach/machine.h */
public enum CpuState {
	CPU_STATE_USER = 0,
	CPU_STATE_SYSTEM = 1,
	CPU_STATE_IDLE = 2,
	CPU_STATE_NICE = 3,
	CPU_STATE_MAX = 4,
}

/* /usr/include/sys/sysctl.h */
public enum CtlVmIdentifiers {
	VM_METER = 1,
	VM_LOADAVG = 2,
	VM_MACHFACTOR = 4,
	VM_SWAPUSAGE = 5,
	VM_MAXID = 6,
}

/// <summary>
/// Swap-usage record that pairs with the VM_SWAPUSAGE identifier; without an explicit attribute, a
/// C# struct still lays out its fields in declaration order.
/// </summary>
public struct xsw_usage {
	public ulong xsu_total;
	public ulong xsu_avail;
	public ulong xsu_used;
	public uint xsu_pagesize;
	public bool xsu_encrypted;
}

/* /usr/include/sys/proc_info.h */
public enum ProcessInfo {
	PROC_PIDTASKALLINFO = 0x02,  /* task and thread information */
	PROC_PIDTHREADINFO = 0x05,   /* thread information */
	PROC_PIDLISTTHREADS = 0x06,  /* thread list */
}

/* /usr/include/sys/proc_info.h */
public unsafe struct proc_taskallinfo {
   /// <summary>
   /// The combined task record puts the BSD part first and the task part second, so swapping these
   /// two fields would misread every value.
   /// </summary>
   public proc_bsdinfo pbsd;
   public proc_taskinfo ptinfo;
}

/* /usr/include/sys/proc_info.h */
[StructLayout(LayoutKind.Sequential)]
public unsafe struct proc_bsdinfo {
	public uint pbi_flags;
	public uint pbi_status;
	public uint pbi_xstatus;
	public uint pbi_pid;
	public uint pbi_ppid;
	public uint pbi_uid;
	public uint pbi_gid;
	public uint pbi_ruid;
	public uint pbi_rgid;
	public uint pbi_svuid;
	public uint pbi_svgid;
	public uint rfu_1;
	public fixed byte pbi_comm[16];   // MAXCOMLEN
	public fixed byte pbi_name[32];   // 2*MAXCOMLEN
	public uint pbi_nfiles;
	public uint pbi_pgid;
	public uint pbi_pjobc;
	public uint e_tdev;
	public uint e_tpgid;
	public int pbi_nice;
	public ulong pbi_start_tvsec;
	public ulong pbi_start_tvusec;
}

/* /usr/include/sys/proc_info.h */
[StructLayout(LayoutKind.Sequential)]
public struct proc_taskinfo {
	public ulong pti_virtual_size;
	public ulong pti_resident_size;
	public ulong pti_total_user;
	public ulong pti_total_system;
	public ulong pti_threads_user;
	public ulong pti_threads_system;
	public int pti_policy;
	public int pti_faults;
	public int pti_pageins;
	public int pti_cow_faults;
	public int pti_messages_sent;
	public int pti_messages_received;
	public int pti_syscalls_mach;
	public int pti_syscalls_unix;
	public int pti_csw;
	public int pti_threadnum;
	public int pti_numrunning;
	public int pti_priority;
}
}
