/*
 * Wraps several Windows settings: the account picture, an immediate log-off, the logon-screen
 * background and a handful of per-user and machine-wide policy values in the registry. Every
 * method is static and none keeps state, so each can be called on its own in any order.
 * SetBackground is the longest path. It turns on the OEM background flag, then places an image in
 * the system's backgrounds folder, first moving any existing default image aside to a backup once.
 * The policy methods write DWORD values of 1 or 0. They log failures through Trace rather than
 * throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ALBELOR.Sys
{
    public class LogoffApi
    {
        /// <summary>
        /// Flags handed straight to ExitWindowsEx. Because LogOff is 0x00, any value that has none
        /// of the action bits set means log off.
        /// </summary>
        [Flags]
        public enum ExitWindows : uint
        {
            // ONE of the following five:
            LogOff = 0x00,
            ShutDown = 0x01,
            Reboot = 0x02,
            PowerOff = 0x08,
            RestartApps = 0x40,
            // plus AT MOST ONE of the following two:
            Force = 0x04,
            ForceIfHung = 0x10,
        }

        [Flags]
        enum ShutdownReason : uint
        {
            /// <summary>
            /// Major codes sit in the third byte and minor codes in the low byte, so one of each is
            /// ORed together. For example, MajorSoftware | MinorUpgrade gives 0x00030003.
            /// MajorOther | MinorOther is 0.
            /// </summary>
            MajorApplication = 0x00040000,
            MajorHardware = 0x00010000,
            MajorLegacyApi = 0x00070000,
            MajorOperatingSystem = 0x00020000,
            MajorOther = 0x00000000,
            MajorPower = 0x00060000,
            MajorSoftware = 0x00030000,
            MajorSystem = 0x00050000,

            MinorBlueScreen = 0x0000000F,
            MinorCordUnplugged = 0x0000000b,
            MinorDisk = 0x00000007,
            MinorEnvironment = 0x0000000c,
            MinorHardwareDriver = 0x0000000d,
            MinorHotfix = 0x00000011,
            MinorHung = 0x00000005,
            MinorInstallation = 0x00000002,
            MinorMaintenance = 0x00000001,
            MinorMMC = 0x00000019,
            MinorNetworkConnectivity = 0x00000014,
            MinorNetworkCard = 0x00000009,
            MinorOther = 0x00000000,
            MinorOtherDriver = 0x0000000e,
            MinorPowerSupply = 0x0000000a,
            MinorProcessor = 0x00000008,
            MinorReconfig = 0x00000004,
            MinorSecurity = 0x00000013,
            MinorSecurityFix = 0x00000012,
            MinorSecurityFixUninstall = 0x00000018,
            MinorServicePack = 0x00000010,
            MinorServicePackUninstall = 0x00000016,
            MinorTermSrv = 0x00000020,
            MinorUnstable = 0x00000006,
            MinorUpgrade = 0x00000003,
            MinorWMI = 0x00000015,

            /// <summary>
            /// The two flags occupy the top bits and can be ORed onto any major/minor pair.
            /// </summary>
            FlagUserDefined = 0x40000000,
            FlagPlanned = 0x80000000
        }

        /// <summary>
        /// The function is bound by ordinal rather than by name. With PreserveSig set to false, a
        /// failing HRESULT from the call is raised as a .NET exception instead of being returned.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "#262", PreserveSig = false)]
        public static extern void SetUserTile(string username, int whatever, string picpath);

        [DllImport("user32.dll")]
        private static extern bool ExitWindowsEx(ExitWindows uFlags, ShutdownReason dwReason);

        /// <summary>
        /// Passes a null user name and 0 as the second argument. A null or empty path falls back to
        /// the relative file name usertile.png.
        /// </summary>
        public static void SetCurrentUserTile(string picPath)
        {
            if (string.IsNullOrEmpty(picPath))
            {
                picPath = "usertile.png";
            }
            SetUserTile(null, 0, picPath);
        }

        /// <summary>
        /// ForceIfHung (0x10) combined with the zero-valued LogOff requests a log-off. Applications
        /// that stop responding are forced closed. The reason code MajorOther is 0. The boolean
        /// result is not examined.
        /// </summary>
        public static void LogOffUser()
        {
            ExitWindowsEx(ExitWindows.ForceIfHung, ShutdownReason.MajorOther);
        }

        /// <summary>
        /// Compares lengths first, then stops at the first differing byte. Passing a null array
        /// throws when its Length is read.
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

        /// <summary>
        /// Every exception, including the one raised when OpenSubKey returns null for a missing
        /// key, lands in the outer catch and is only logged.
        /// </summary>
        public static void SetBackground(string sourceFile)
        {
            try
            {
                RegistryKey LogonUIBackgroundRegKey =
                    Registry.LocalMachine.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background",
                    true);

                // The flag is written before any file checks, so it stays set even when a later
                // step returns early.
                LogonUIBackgroundRegKey.SetValue("OEMBackground", 1,
                    RegistryValueKind.DWord);
                LogonUIBackgroundRegKey.Close();

                // A relative source name is looked up against the process's current directory by
                // File.Exists and File.Copy.
                if (string.IsNullOrEmpty(sourceFile))
                {
                    sourceFile = "backgroundDefault.jpg";
                }

                string dir = Path.Combine(
                    System.Environment.GetFolderPath(Environment.SpecialFolder.System),
                    @"oobe\info\backgrounds");
                // ChangeExtension swaps ".jpg" for ".Original.jpg", giving
                // backgroundDefault.Original.jpg in the same folder as the target.
                string bakFile = Path.Combine(dir,
                    Path.ChangeExtension("backgroundDefault.jpg", ".Original.jpg"));
                string targetFile = Path.Combine(dir, "backgroundDefault.jpg");


                // An existing backup means the original image has already been moved aside. The
                // method then stops without copying, even if the source has changed since.
                if (File.Exists(bakFile))
                {
                    Trace.WriteLine("bakfile " + bakFile + " exists");
                    return;
                }

                if (!File.Exists(sourceFile))
                {
                    Trace.WriteLine("missing sourcefile " + sourceFile);
                    return;
                }

                if (!Directory.Exists(dir))
                {
                    Trace.WriteLine("missing directory " + dir);
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"directory creation failed: {ex}");
                        return;
                    }
                }

                // Comparing contents before copying avoids a needless overwrite. Moving the
                // current file to the backup name keeps the original recoverable.
                if (File.Exists(targetFile))
                {
                    var orig = File.ReadAllBytes(targetFile);
                    var source = File.ReadAllBytes(sourceFile);
                    if (BytesAreEqual(orig,source))
                    {
                        Trace.WriteLine("background is already in place at " + targetFile);
                        return;
                    }
                    if (!File.Exists(bakFile))
                    {
                        Trace.WriteLine("move " + targetFile + " to " + bakFile);
                        File.Move(targetFile, bakFile);
                    }
                }
                else
                {
                    Trace.WriteLine("not found: " + targetFile);
                }
                Trace.WriteLine("copy " + sourceFile + " to " + targetFile);
                // The overwrite flag lets the copy replace a target that was not moved, for
                // example when no target existed before.
                File.Copy(sourceFile, targetFile, true);
            }
            catch(Exception ex)
            {
                Trace.WriteLine("error while installing background: " + ex.Message);
            }
        }

        /// <summary>
        /// CreateSubKey opens the key, or creates it if absent, under the current user's hive. The
        /// value is written as a DWORD. Errors are traced and not rethrown, so callers cannot tell
        /// success from failure.
        /// </summary>
        public static void SetCurrentUserSystemPolicy(string name, int val)
        {
            try
            {
                string keyPath = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
                Registry.CurrentUser.CreateSubKey(keyPath)
                    .SetValue(name, val, RegistryValueKind.DWord);
                Trace.WriteLine(name + "=" + val.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"error setting {name}={val}: {ex}");
            }
        }

        /// <summary>
        /// The DisableTaskManager, DisableChangePassword and DisableLockWorkstation helpers map
        /// true to 1 and false to 0 for their named value under the per-user System policy key.
        /// </summary>
        public static void DisableTaskManager(bool disable)
        {
            SetCurrentUserSystemPolicy("DisableTaskMgr", disable ? 1 : 0);
        }

        public static void DisableChangePassword(bool disable)
        {
            SetCurrentUserSystemPolicy("DisableChangePassword", disable ? 1 : 0);
        }

        public static void DisableLockWorkstation(bool disable)
        {
            SetCurrentUserSystemPolicy("DisableLockWorkstation", disable ? 1 : 0);
        }

        /// <summary>
        /// Same pattern as SetCurrentUserSystemPolicy, but it writes under the local-machine hive.
        /// Failures such as denied access are traced and swallowed.
        /// </summary>
        public static void DisableLockScreen(bool disable)
        {
            string name = "NoLockScreen";
            int val = disable ? 1 : 0;
            try
            {
                string keyPath = @"SOFTWARE\Policies\Microsoft\Windows\Personalization";
                Registry.LocalMachine.CreateSubKey(keyPath)
                    .SetValue(name, val, RegistryValueKind.DWord);
                Trace.WriteLine(name + "=" + val.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"error setting {name}={val}: {ex}");
            }

        }
    }
}
