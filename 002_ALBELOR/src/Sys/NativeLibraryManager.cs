/*
 * Loads native libraries by file path on Windows, Linux or macOS and caches each resulting handle.
 * Load first looks for the file in a subfolder named after CoreEnvironment.PlatformName, then
 * directly in the given folder, and throws if neither exists. The private LoadLibrary resolves the
 * full path and returns a cached handle when there is one. Otherwise it calls the platform loader
 * chosen by CoreEnvironment.Platform and records the handle only when loading succeeds. SystemApi
 * bundles standard Win32 constants with three nested classes that expose the same loader members
 * for each platform.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace ALBELOR.Sys
{
    public class NativeLibraryManager
    {
        class SystemApi
        {
            /// <summary>
            /// Native DLL names used as DllImport targets.
            /// </summary>
            internal const string ADVAPI32 = "advapi32.dll";
            internal const uint ANONYMOUS_LOGON_LUID = 998;

            internal const string CRYPT32 = "crypt32.dll";

            /// <summary>
            /// Block size and scope flags for CryptProtectMemory.
            /// </summary>
            internal const uint CRYPTPROTECTMEMORY_BLOCK_SIZE = 16;
            internal const uint CRYPTPROTECTMEMORY_CROSS_PROCESS = 0x01;
            internal const uint CRYPTPROTECTMEMORY_SAME_LOGON = 0x02;
            internal const uint CRYPTPROTECTMEMORY_SAME_PROCESS = 0x00;

            /// <summary>
            /// CSIDL folder identifiers as used by the shell folder-path functions.
            /// </summary>
            internal const int CSIDL_APPDATA = 26;
            internal const int CSIDL_COMMON_APPDATA = 35;
            internal const int CSIDL_COOKIES = 33;
            internal const int CSIDL_DESKTOP = 0;
            internal const int CSIDL_DESKTOPDIRECTORY = 16;
            internal const int CSIDL_DRIVES = 17;
            internal const int CSIDL_FAVORITES = 6;
            internal const int CSIDL_HISTORY = 34;
            internal const int CSIDL_INTERNET_CACHE = 32;
            internal const int CSIDL_LOCAL_APPDATA = 28;
            internal const int CSIDL_MYMUSIC = 13;
            internal const int CSIDL_MYPICTURES = 39;
            internal const int CSIDL_PERSONAL = 5;
            internal const int CSIDL_PROGRAM_FILES = 38;
            internal const int CSIDL_PROGRAM_FILES_COMMON = 43;
            internal const int CSIDL_PROGRAMS = 2;
            internal const int CSIDL_RECENT = 8;
            internal const int CSIDL_SENDTO = 9;
            internal const int CSIDL_STARTMENU = 11;
            internal const int CSIDL_STARTUP = 7;
            internal const int CSIDL_SYSTEM = 37;
            internal const int CSIDL_TEMPLATES = 21;

            /// <summary>
            /// Console control event codes delivered to a console control handler.
            /// </summary>
            internal const int CTRL_BREAK_EVENT = 1;
            internal const int CTRL_C_EVENT = 0;
            internal const int CTRL_CLOSE_EVENT = 2;
            internal const int CTRL_LOGOFF_EVENT = 5;
            internal const int CTRL_SHUTDOWN_EVENT = 6;

            internal const int DOMAIN_USER_RID_GUEST = 501;

            internal const uint DUPLICATE_CLOSE_SOURCE = 1;
            internal const uint DUPLICATE_SAME_ACCESS = 2;
            internal const uint DUPLICATE_SAME_ATTRIBUTES = 4;

            internal const int ENABLE_ECHO_INPUT = 0x0004;
            internal const int ENABLE_LINE_INPUT = 0x0002;
            internal const int ENABLE_PROCESSED_INPUT = 0x0001;

            /// <summary>
            /// Standard Win32 error codes as reported by GetLastError.
            /// </summary>
            internal const int ERROR_ACCESS_DENIED = 5;
            internal const int ERROR_ALREADY_EXISTS = 183;
            internal const int ERROR_BAD_IMPERSONATION_LEVEL = 1346;
            internal const int ERROR_BAD_LENGTH = 24;
            internal const int ERROR_BAD_PATHNAME = 161;
            internal const int ERROR_CALL_NOT_IMPLEMENTED = 120;
            internal const int ERROR_CANT_OPEN_ANONYMOUS = 1347;
            internal const int ERROR_DLL_INIT_FAILED = 1114;
            internal const int ERROR_ENVVAR_NOT_FOUND = 203;
            internal const int ERROR_FILE_EXISTS = 80;
            internal const int ERROR_FILE_NOT_FOUND = 2;
            internal const int ERROR_FILENAME_EXCED_RANGE = 206;
            internal const int ERROR_INSUFFICIENT_BUFFER = 122;
            internal const int ERROR_INVALID_ALBELOR = 1336;
            internal const int ERROR_INVALID_DATA = 13;
            internal const int ERROR_INVALID_DRIVE = 15;
            internal const int ERROR_INVALID_FUNCTION = 1;
            internal const int ERROR_INVALID_HANDLE = 6;
            internal const int ERROR_INVALID_NAME = 123;
            internal const int ERROR_INVALID_OWNER = 1307;
            internal const int ERROR_INVALID_PARAMETER = 87;
            internal const int ERROR_INVALID_PRIMARY_GROUP = 1308;
            internal const int ERROR_INVALID_SECURITY_DESCR = 1338;
            internal const int ERROR_INVALID_SID = 1337;
            internal const int ERROR_MORE_DATA = 234;
            internal const int ERROR_NO_DATA = 232;
            internal const int ERROR_NO_MORE_FILES = 18;
            internal const int ERROR_NO_SECURITY_ON_OBJECT = 1350;
            internal const int ERROR_NO_SUCH_PRIVILEGE = 1313;
            internal const int ERROR_NO_TOKEN = 1008;
            internal const int ERROR_NON_ACCOUNT_SID = 1257;
            internal const int ERROR_NONE_MAPPED = 1332;
            internal const int ERROR_NOT_ALL_ASSIGNED = 1300;
            internal const int ERROR_NOT_ENOUGH_MEMORY = 8;
            internal const int ERROR_NOT_READY = 21;
            internal const int ERROR_NOT_SUPPORTED = 50;
            internal const int ERROR_OPERATION_ABORTED = 995;
            internal const int ERROR_PATH_NOT_FOUND = 3;
            internal const int ERROR_PIPE_NOT_CONNECTED = 233;
            internal const int ERROR_PRIVILEGE_NOT_HELD = 1314;
            internal const int ERROR_SHARING_VIOLATION = 32;
            internal const int ERROR_SUCCESS = 0;
            internal const int ERROR_TRUSTED_RELATIONSHIP_FAILURE = 1789;
            internal const int ERROR_UNKNOWN_REVISION = 1305;

            internal const int EVENT_MODIFY_STATE = 2;

            internal const int FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
            internal const int FILE_ATTRIBUTE_READONLY = 0x00000001;
            internal const int FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;
            internal const int FILE_TYPE_CHAR = 0x0002;
            internal const int FILE_TYPE_DISK = 0x0001;
            internal const int FILE_TYPE_PIPE = 0x0003;

            internal const int FIND_ENDSWITH = 0x00200000;
            internal const int FIND_FROMEND = 0x00800000;
            internal const int FIND_FROMSTART = 0x00400000;
            internal const int FIND_STARTSWITH = 0x00100000;

            // Error codes from http://msdn.microsoft.com/library/default.asp?url=/library/en-us/debug/base/system_error_codes.asp
            private const int FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;

            private const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
            private const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
            internal const int HWND_BROADCAST = 0xffff;

            internal readonly static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            internal const int INVALID_FILE_SIZE = -1;
            internal const int IO_REPARSE_TAG_MOUNT_POINT = unchecked((int)0xA0000003);

            internal const string KERNEL32 = "kernel32.dll";

            /// <summary>
            /// Registry access-right masks. KEY_READ and KEY_WRITE are combinations of the single
            /// rights above them together with standard rights.
            /// </summary>
            internal const int KEY_CREATE_LINK = 0x0020;
            internal const int KEY_CREATE_SUB_KEY = 0x0004;
            internal const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
            internal const short KEY_EVENT = 0x0001;
            internal const int KEY_NOTIFY = 0x0010;
            internal const int KEY_QUERY_VALUE = 0x0001;
            internal const int KEY_READ = 0x20019;
            internal const int KEY_SET_VALUE = 0x0002;
            internal const int KEY_WRITE = 0x20006;

            internal const int LCID_SUPPORTED = 0x00000002;
            internal const int LCMAP_SORTKEY = 0x00000400;
            internal const int LMEM_FIXED = 0x0000;
            internal const int LMEM_ZEROINIT = 0x0040;
            internal const int LPTR = 0x0040;
            internal const string LSTRCPY = "lstrcpy";
            internal const string LSTRCPYN = "lstrcpyn";
            internal const string LSTRLEN = "lstrlen";
            internal const string LSTRLENA = "lstrlenA";
            internal const string LSTRLENW = "lstrlenW";
            internal const int MEM_COMMIT = 0x1000;
            internal const int MEM_FREE = 0x10000;
            internal const int MEM_RELEASE = 0x8000;
            internal const int MEM_RESERVE = 0x2000;
            internal const string MICROSOFT_KERBEROS_NAME = "Kerberos";
            internal const string MOVEMEMORY = "RtlMoveMemory";
            internal const string MSCORWKS = "mscorwks.dll";
            internal const int MUTEX_ALL_ACCESS = 0x1F0001;// winnt
            internal const int MUTEX_MODIFY_STATE = 0x00000001; // win9x

            internal const int NameSamCompatible = 2;
            internal const string OLE32 = "ole32.dll";

            internal const string OLEAUT32 = "oleaut32.dll";

            internal const int PAGE_READWRITE = 0x04;
            internal const int READ_CONTROL = 0x00020000;

            /// <summary>
            /// Registry value type codes. REG_DWORD and REG_DWORD_LITTLE_ENDIAN share the value 4.
            /// </summary>
            internal const int REG_BINARY = 3;
            internal const int REG_DWORD = 4;
            internal const int REG_DWORD_BIG_ENDIAN = 5;
            internal const int REG_DWORD_LITTLE_ENDIAN = 4;
            internal const int REG_EXPAND_SZ = 2;
            internal const int REG_FULL_RESOURCE_DESCRIPTOR = 9;
            internal const int REG_LINK = 6;
            internal const int REG_MULTI_SZ = 7;
            internal const int REG_NONE = 0;
            internal const int REG_QWORD = 11;
            internal const int REG_RESOURCE_LIST = 8;
            internal const int REG_RESOURCE_REQUIREMENTS_LIST = 10;
            internal const int REG_SZ = 1;

            internal const int REPLACEFILE_IGNORE_MERGE_ERRORS = 0x00000002;
            internal const int REPLACEFILE_WRITE_THROUGH = 0x00000001;

            /// <summary>
            /// Attribute flags for groups and privileges in access tokens.
            /// </summary>
            internal const uint SE_GROUP_ENABLED = 0x00000004;
            internal const uint SE_GROUP_ENABLED_BY_DEFAULT = 0x00000002;
            internal const uint SE_GROUP_LOGON_ID = 0xC0000000;
            internal const uint SE_GROUP_MANDATORY = 0x00000001;
            internal const uint SE_GROUP_OWNER = 0x00000008;
            internal const uint SE_GROUP_RESOURCE = 0x20000000;
            internal const uint SE_GROUP_USE_FOR_DENY_ONLY = 0x00000010;
            internal const uint SE_PRIVILEGE_DISABLED = 0x00000000;
            internal const uint SE_PRIVILEGE_ENABLED = 0x00000002;
            internal const uint SE_PRIVILEGE_ENABLED_BY_DEFAULT = 0x00000001;
            internal const uint SE_PRIVILEGE_USED_FOR_ACCESS = 0x80000000;

            internal const string SECUR32 = "secur32.dll";
            internal const int SECURITY_ANONYMOUS = 0;
            internal const int SECURITY_ANONYMOUS_LOGON_RID = 7;
            internal const int SECURITY_AUTHENTICATED_USER_RID = 11;
            internal const int SECURITY_BUILTIN_DOMAIN_RID = 32;
            internal const int SECURITY_LOCAL_SYSTEM_RID = 18;
            internal const int SECURITY_SQOS_PRESENT = 0x00100000;
            internal const int SEM_FAILCRITICALERRORS = 1;
            internal const int SEMAPHORE_MODIFY_STATE = 0x00000002;
            internal const string SHFOLDER = "shfolder.dll";
            internal const int SHGFP_TYPE_CURRENT = 0;
            internal const string SHIM = "mscoree.dll";
            internal const int STANDARD_RIGHTS_READ = 0x00020000;
            internal const int STANDARD_RIGHTS_WRITE = 0x00020000;
            /// <summary>
            /// NTSTATUS results. Most of these are declared uint, so the unchecked keeps the
            /// high-bit hex literals as constants.
            /// </summary>
            internal const uint STATUS_ACCESS_DENIED = unchecked(0xC0000022);
            internal const int STATUS_ACCOUNT_RESTRICTION = unchecked((int)0xC000006E);
            internal const uint STATUS_INSUFFICIENT_RESOURCES = unchecked(0xC000009A);
            internal const uint STATUS_NO_MEMORY = unchecked(0xC0000017);
            internal const uint STATUS_NONE_MAPPED = unchecked(0xC0000073);
            internal const uint STATUS_OBJECT_NAME_NOT_FOUND = unchecked(0xC0000034);
            internal const uint STATUS_SOME_NOT_MAPPED = 0x00000107;
            internal const uint STATUS_SUCCESS = 0;
            internal const int STD_ERROR_HANDLE = -12;
            internal const int STD_INPUT_HANDLE = -10;
            internal const int STD_OUTPUT_HANDLE = -11;
            internal const int SYNCHRONIZE = 0x00100000;

            internal readonly static IntPtr NULL = IntPtr.Zero;

            internal const int UOI_FLAGS = 1;
            internal const string USER32 = "user32.dll";
            internal const int VER_PLATFORM_WIN32_NT = 2;
            internal const int VER_PLATFORM_WIN32_WINDOWS = 1;
            internal const int VER_PLATFORM_WIN32s = 0;
            internal const int VER_PLATFORM_WINCE = 3;
            internal const int WM_SETTINGCHANGE = 0x001A;
            internal const int WSF_VISIBLE = 0x0001;

            /// <summary>
            /// The dlclose and dlsym entry points are bound under Windows-style names, so the
            /// Linux, Mac and Win classes all offer LoadLibrary, GetProcAddress and FreeLibrary.
            /// </summary>
            public static class Linux
            {
                private const string LibraryPath = "LD_LIBRARY_PATH";
                private const string DynamicLoadingLibraryName = "libdl.so.2";

                [DllImport(DynamicLoadingLibraryName, EntryPoint = "dlclose")]
                public static extern int FreeLibrary(IntPtr hLibModule);

                [DllImport(DynamicLoadingLibraryName, EntryPoint = "dlsym")]
                public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

                [DllImport(DynamicLoadingLibraryName)]
                private static extern IntPtr dlopen([MarshalAs(UnmanagedType.LPStr)] string filename, int flag);

                public static IntPtr LoadLibrary(string filename)
                {
                    // Flag 0x0001 is the value the Mac branch labels RTLD_LAZY, here used without
                    // RTLD_GLOBAL.
                    return dlopen(filename, 0x0001);
                }
            }
            public static class Mac
            {
                private const string LibraryPath = "DYLD_LIBRARY_PATH";
                private const string DynamicLoadingLibraryName = "libdl.dylib";

                [DllImport(DynamicLoadingLibraryName, EntryPoint = "dlclose")]
                public static extern int FreeLibrary(IntPtr hLibModule);

                [DllImport(DynamicLoadingLibraryName, EntryPoint = "dlsym")]
                public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

                [DllImport(DynamicLoadingLibraryName)]
                private static extern IntPtr dlopen([MarshalAs(UnmanagedType.LPStr)] string filename, int flag);

                public static IntPtr LoadLibrary(string filename)
                {
                    return dlopen(filename, 0x0001 | 0x0008); // RTLD_LAZY | RTLD_GLOBAL
                }
            }
            public static class Win
            {
                [DllImport("kernel32.dll")]
                public static extern int FreeLibrary(IntPtr hLibModule);

                [DllImport("kernel32.dll")]
                public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

                /// <summary>
                /// Binds the ANSI LoadLibraryA. SetLastError lets Marshal.GetLastWin32Error report
                /// why a load returned zero.
                /// </summary>
                [DllImport("kernel32.dll", EntryPoint = "LoadLibraryA", CharSet = CharSet.Ansi, SetLastError = true)]
                public static extern IntPtr LoadLibrary(string lpLibFileName);
            }
        }
        /// <summary>
        /// Keyed by full path, so relative and absolute spellings of the same file share one entry.
        /// It is static and shared by every caller in the process.
        /// </summary>
        static Dictionary<string,IntPtr> LoadedLibs = new();
        /// <summary>
        /// With folder "/app", platform name "P" and lib "x.so", it tries "/app/P/x.so" and then
        /// "/app/x.so". Only the existence of each file is checked before loading.
        /// </summary>
        public static IntPtr Load(string path, string lib)
        {
            var p = CoreEnvironment.PlatformName;
            var arch = Path.Combine(Path.Combine(path, p), lib);
            if (File.Exists(arch))
            {
                return LoadLibrary(arch);
            }

            var gen = Path.Combine(path, lib);
            if (File.Exists(gen))
            {
                return LoadLibrary(gen);
            }

            var s = "cannot load " + arch + " nor fallback " + gen;
            Trace.WriteLine(s);
            throw new Exception(s);
        }

        private static IntPtr LoadLibrary(string dll)
        {
            // Normalising to a full path before the cache lookup keeps the same file from being
            // loaded twice under different relative names.
            string dllpath = Path.GetFullPath(dll);
            if (LoadedLibs.TryGetValue(dllpath, out IntPtr value))
            {
                return value;
            }

            Trace.WriteLine("load library " + dll
                + " --- " + dllpath
                + " " + File.GetLastWriteTime(dllpath));

            // Only the Unix, MacOSX and Win32NT platform values are handled. Any other value
            // throws before a handle is recorded.
            var platform = CoreEnvironment.Platform;
            switch (platform)
            {
                case PlatformID.Unix:
                    value = SystemApi.Linux.LoadLibrary(dllpath);
                    break;

                case PlatformID.MacOSX:
                    value = SystemApi.Mac.LoadLibrary(dllpath);
                    break;

                case PlatformID.Win32NT:
                    value = SystemApi.Win.LoadLibrary(dllpath);
                    break;

                default:
                    throw new Exception("unknown platform " + platform.ToString());
            }

            // A zero handle means the loader failed. The last recorded error code goes into the
            // message, and one specific code gets an extra hint appended. The failed path is not
            // cached, so a later call tries again.
            if (value == IntPtr.Zero)
            {
                int err = Marshal.GetLastWin32Error();
                string msg = "error " + err.ToString() + ": unable to load " + dllpath;
                if (err == 14001)
                {
                    msg += "; winsxs config error, probably missing vcrt dlls/manifests";
                }
                Trace.WriteLine(msg);
                throw new IOException(msg);
            }

            // Add is reached only after the cache lookup missed.
            LoadedLibs.Add(dllpath, value);
            Trace.WriteLine("loaded " + dllpath);
            return value;
        }

        /// <summary>
        /// Resolves the folder from the executing assembly's Location and then follows the same
        /// two-step search as the two-argument Load.
        /// </summary>
        public static void Load(string lib)
        {
            Load(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), lib);
        }
    }
}
