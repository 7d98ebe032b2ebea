/*
 * Manages this executable as a Windows service and as the per-user logon shell. The service name
 * and display name are read once per process from a ".service.config" file beside the executable,
 * and missing entries fall back to the executable name; the ServiceName and DisplayName getters
 * trigger that load. Install and Remove run a transacted installer that registers the entry
 * assembly to run as LocalSystem with automatic start. Start, Stop, Info, Enable and Disable act
 * on the installed service through a ServiceController or the service control manager API. The
 * shell section writes, reads or deletes the Shell value under the current user's Winlogon
 * registry key.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ALBELOR.Sys
{
    public class ServiceManager
    {
        /// <summary>
        /// Guards the one-time config load, so two first callers of LoadServiceConfig do not both
        /// read and save the file.
        /// </summary>
        private static object LockObject = new Object();
        /// <summary>
        /// When true, Running reports false even in a non-interactive session.
        /// </summary>
        internal static bool UserInteractiveOverride = false;
        /// <summary>
        /// Set when the process was started to run as a service ("runasservice").
        /// </summary>
        public static bool RunningAsService = false;

        private const string ShowCallStackArg = "/showCallStack";

        /// <summary>
        /// _ServiceName doubles as the loaded flag: LoadServiceConfig returns at once when it is
        /// non-null, so the config file is read at most once per process.
        /// </summary>
        private static string _ServiceName = null;
        public static string ServiceName { get { LoadServiceConfig(); return _ServiceName; } }
        private static string _DisplayName = null;
        public static string DisplayName { get { LoadServiceConfig(); return _DisplayName; } }
        /// <summary>
        /// Upper bound for Start and Stop to wait for the target status, 60 seconds; if the status
        /// is not reached in time, WaitForStatus throws a timeout exception.
        /// </summary>
        public static TimeSpan WaitTimeout = new System.TimeSpan(0, 0, 60);

        /// <summary>
        /// Location of the entry assembly; it is passed as the assembly path to the installer and
        /// compared with the stored shell value.
        /// </summary>
        public static string ExePath
        {
            get
            {
                return System.Reflection.Assembly.GetEntryAssembly().Location;
            }
        }
        /// <summary>
        /// Appends ".service.config" to the executable name without its extension and combines it
        /// with the result of IO.GetDirectoryName; for tool.exe the file name becomes
        /// tool.service.config.
        /// </summary>
        public static string GetConfigPath(string exePath)
        {
            var exeDir = IO.GetDirectoryName(exePath);
            var configPath = Path.Combine(exeDir, Path.GetFileNameWithoutExtension(exePath) + ".service.config");
            return configPath;
        }
        /// <summary>
        /// Double-checked lock: the unlocked test makes repeat calls cheap, and the test inside the
        /// lock stops a thread that waited on the lock from loading a second time.
        /// </summary>
        public static void LoadServiceConfig(string externalExePath = null)
        {
            if (_ServiceName != null)
                return;
            lock (LockObject)
            {
                if (_ServiceName != null)
                    return;

                // An external path reads another executable's service config; that config is never
                // written back.
                var exePath = externalExePath ?? ExePath;
                var exeName = Path.GetFileNameWithoutExtension(exePath);
                var configPath = GetConfigPath(exePath);

                Debug.WriteLine("open service config " + configPath);

                AppSettings parser = new AppSettings(configPath);
                // Missing keys get defaults: for tool.exe, servicename becomes "tool" and
                // displayname becomes "tool service".
                if (parser["servicename"] == null)
                    parser["servicename"] = exeName;
                if (parser["displayname"] == null)
                    parser["displayname"] = exeName + " service";
                // The file is saved only when defaults were added and the config belongs to this
                // process; a failed save is printed, and the defaults are still used in memory.
                if (parser.Modified && externalExePath == null)
                {
                    try
                    {
                        parser.Save(configPath);
                        Console.WriteLine("service config saved to " + configPath);
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine("error saving service config " + configPath + ": " + ex.ToString());
                    }
                }


                // Assigning _ServiceName marks the load as done for every later caller.
                _ServiceName = parser["servicename"];
                _DisplayName = parser["displayname"];
            }
        }
        public static void Install()
        {
            InstallUninstall(true);
        }
        public static void Remove()
        {
            InstallUninstall(false);
        }


        /// <summary>
        /// Adds two installers: a ServiceProcessInstaller running as LocalSystem with null user and
        /// password, and a ServiceInstaller with the configured names and automatic start. Reading
        /// ServiceName here triggers LoadServiceConfig.
        /// </summary>
        public static void InitInstaller(Installer mainInstaller)
        {
            InstallerCollection installers = mainInstaller.Installers;
            var serviceInstaller = new ServiceProcessInstaller();
            serviceInstaller.Account = ServiceAccount.LocalSystem;
            serviceInstaller.Username = null;
            serviceInstaller.Password = null;
            installers.Add(serviceInstaller);

            var processInstaller = new ServiceInstaller();
            processInstaller.ServiceName = ServiceManager.ServiceName;
            processInstaller.DisplayName = ServiceManager.DisplayName;
            processInstaller.StartType = ServiceStartMode.Automatic;
            installers.Add(processInstaller);
        }
        /// <summary>
        /// The /assemblypath argument tells the installers which executable to register; the
        /// transacted installer rolls back every step if one step fails. Install gets an empty
        /// state Hashtable, Uninstall a null one.
        /// </summary>
        private static void InstallUninstall(bool install)
        {
            var mainInstaller = new TransactedInstaller();
            InitInstaller(mainInstaller);

            
            var assemblyArg = string.Format("/assemblypath={0}", ExePath);
            string[] arguments = new string[] { assemblyArg };
            var context = new InstallContext("", arguments);

            mainInstaller.Context = context;
            if (install)
                mainInstaller.Install(new Hashtable());
            else
                mainInstaller.Uninstall(null);
        }

        /// <summary>
        /// True when the process has no interactive desktop, as in a service session, unless
        /// UserInteractiveOverride forces false.
        /// </summary>
        public static bool Running
        {
            get
            {
                if (UserInteractiveOverride)
                    return false;
                else
                    return !Environment.UserInteractive;
            }
        }
        /// <summary>
        /// Builds a new ServiceController on each access, so each operation reads fresh status
        /// through its own instance.
        /// </summary>
        private static ServiceController SvcController
        {
            get
            {
                return new ServiceController(ServiceName);
            }
        }
        /// <summary>
        /// Log label; for example "[tool] tool service".
        /// </summary>
        private static string FullName
        {
            get
            {
                return "[" + ServiceName + "] " + DisplayName;
            }
        }
        /// <summary>
        /// Blocks for up to WaitTimeout until the service is Running, then prints the status.
        /// </summary>
        public static void Start()
        {
            var svc = SvcController;
            Console.WriteLine("Start " + FullName);
            svc.Start();
            Console.WriteLine("Wait for run " + FullName);
            svc.WaitForStatus(ServiceControllerStatus.Running, WaitTimeout);
            Console.WriteLine(svc.Status.ToString());

        }
        /// <summary>
        /// Stops and waits only when the service accepts a stop; otherwise it just prints the
        /// current status.
        /// </summary>
        public static void Stop()
        {
            var svc = SvcController;
            Console.WriteLine("Stop " + FullName);
            if (svc.CanStop)
            {
                svc.Stop();
                svc.WaitForStatus(ServiceControllerStatus.Stopped, ServiceManager.WaitTimeout);
            }
            Console.WriteLine(svc.Status.ToString());
        }
        public static void Info()
        {
            Console.WriteLine("Service Info: " + FullName);

            ServiceController svc = SvcController;
            Console.WriteLine(svc.Status.ToString());
        }
        /// <summary>
        /// Enable means automatic start, not manual start.
        /// </summary>
        public static void Enable()
        {
            ChangeStartMode(ServiceStartMode.Automatic);
        }
        public static void Disable()
        {
            ChangeStartMode(ServiceStartMode.Disabled);
        }
        #region Win API

        /// <summary>
        /// Passed for fields that ChangeServiceConfig must leave as they are.
        /// </summary>
        private const uint SERVICE_NO_CHANGE = 0xffffffff;
        private const uint SERVICE_QUERY_CONFIG = 0x00000001;
        private const uint SERVICE_CHANGE_CONFIG = 0x00000002;
        private const uint SC_MANAGER_ALL_ACCESS = 983103;
        [DllImport("advapi32.dll")]
        public static extern int CloseServiceHandle(IntPtr hSCObject);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool ChangeServiceConfig(IntPtr hService, uint nServiceType, uint nStartType, uint nErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, [In] char[] lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);
        #endregion
        /// <summary>
        /// Opens the service control manager with full access and the service with query and
        /// change-config rights, then changes only the start type. Service type and error control
        /// get SERVICE_NO_CHANGE, and the null strings and pointer leave the other settings
        /// untouched.
        /// </summary>
        public static void ChangeStartMode(ServiceStartMode mode, ServiceController svc = null)
        {
            if (svc == null) svc = SvcController;
            var scManagerHandle = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scManagerHandle == IntPtr.Zero)
                throw new ExternalException("Open Service Manager Error for " + svc.DisplayName);

            // The name comes from svc, so a controller passed in selects its own service instead
            // of the configured one.
            var serviceHandle = OpenService(scManagerHandle, svc.ServiceName, SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG);
            if (serviceHandle == IntPtr.Zero)
                throw new ExternalException("Open Service Error for " + svc.DisplayName);

            var result = ChangeServiceConfig(
                serviceHandle,
                SERVICE_NO_CHANGE, (uint)mode, SERVICE_NO_CHANGE,
                null, null, IntPtr.Zero, null, null, null, null
                );

            if (result == false)
            {
                // GetLastWin32Error is meaningful because the import sets SetLastError;
                // Win32Exception supplies the system message text.
                var nError = Marshal.GetLastWin32Error();
                var win32Exception = new Win32Exception(nError);
                throw new ExternalException(svc.DisplayName + " - Could not change service start type: " + win32Exception.Message);
            }

            CloseServiceHandle(serviceHandle);
            CloseServiceHandle(scManagerHandle);
        }

        #region shell managment

        #region installation

        const string WinLogonKey = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
        const string ShellKey = "Shell";
        /// <summary>
        /// Writes the Shell value under the current user's Winlogon key, so Windows starts this
        /// command line in place of the default shell at this user's logon. With no argument, the
        /// current command line is used. Failures, including a missing key, are printed and not
        /// thrown.
        /// </summary>
        public static void InstallShell(string shell = null)
        {
            try
            {
                if (String.IsNullOrEmpty(shell))
                    shell = GetCommandLineWithArgsForShell();
                var key = Registry.CurrentUser.OpenSubKey(WinLogonKey, true);
                key.SetValue(ShellKey, shell);
                key.Close();
                Console.WriteLine("installed user shell " + shell);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("error installing user shell: " + ex.ToString());
            }
        }
        /// <summary>
        /// Rebuilds the command line from an absolute program path plus the other arguments, each
        /// passed through AppArguments.QuotedArg. Arguments equal to the InstallShell command name
        /// (case-insensitive) are dropped, so the stored shell does not reinstall itself. For
        /// app.exe run with InstallShell and /x, only the quoted full path and the quoted /x
        /// remain.
        /// </summary>
        public static string GetCommandLineWithArgsForShell()
        {
            var cmdline = Environment.GetCommandLineArgs();
            Debug.WriteLine("command line args for shell:");
            Debug.Indent();
            foreach (var s in cmdline) Debug.WriteLine(s);
            Debug.Unindent();

            var cmdlineNeu = new StringBuilder();
            // GetFullPath resolves a relative program path against the current directory now,
            // because the stored line runs later at logon.
            var progpath = Path.GetFullPath(cmdline[0]);
            cmdlineNeu.Append(AppArguments.QuotedArg(progpath));
            foreach (var arg in cmdline.Skip(1))
                if (string.Compare(arg, ALBELOR.UI.Manager.Application.Commands.InstallShell.ToString(), true) != 0)
                    cmdlineNeu.Append(" " + AppArguments.QuotedArg(arg));

            string final = cmdlineNeu.ToString();
            Debug.WriteLine("final command line: " + final);
            return final;
        }
        /// <summary>
        /// Deletes the per-user Shell value; DeleteValue throws when the value is absent, and that
        /// is printed like any other error.
        /// </summary>
        public static void RemoveShell()
        {
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(WinLogonKey, true);
                key.DeleteValue(ShellKey);
                key.Close();
                Console.WriteLine("removed user shell");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("error removing user shell: " + ex.ToString());
            }
        }
        /// <summary>
        /// Tests whether the stored Shell value starts with the executable path minus its
        /// extension, ignoring case; for ExePath C:\dir\app.exe the prefix is C:\dir\app.
        /// </summary>
        public static bool IsInstalledShell
        {
            get
            {
                var shell = GetShell();
                if (String.IsNullOrEmpty(shell))
                {
                    System.Diagnostics.Debug.WriteLine("no user shell installed");
                    return false;
                }

                var fname = ServiceManager.ExePath;
                var ext = Path.GetExtension(fname);
                // Stripping the extension lets the prefix match whatever follows the name, such as
                // .exe, a closing quote or arguments.
                if (ext != null && ext.Length > 0)
                    fname = fname.Substring(0, fname.Length - ext.Length);


                // A leading quote mark on the stored value is skipped for this prefix test.
                var res = shell.TrimStart('"').StartsWith(fname, StringComparison.InvariantCultureIgnoreCase);
                System.Diagnostics.Debug.WriteLine("shell check " + res.ToString() + ": [" + shell + "] prog:" + fname);
                return res;

            }
        }
        /// <summary>
        /// Returns null when the key or value is missing, when the value is not a string, or when
        /// reading fails.
        /// </summary>
        public static string GetShell()
        {
            try
            {
                var skey = Registry.CurrentUser.OpenSubKey(WinLogonKey, false);
                if (skey != null)
                {
                    var res = skey.GetValue(ShellKey) as string;
                    skey.Close();
                    return res;
                }
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);

            }
            return null;
        }
        #endregion
        #endregion
    }
}
