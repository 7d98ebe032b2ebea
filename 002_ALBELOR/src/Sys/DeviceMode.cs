/*
 * Keeps a printer DEVMODE as raw bytes (the public fields plus the driver-private tail) and as a
 * parsed DEVMODE struct used to read fields. An instance is built from a hex string, a byte array,
 * a native pointer, or PrinterSettings/PageSettings. The struct is then parsed from the same bytes
 * or pointer. SetHdevmodeTo writes the bytes back into both settings objects, but first checks
 * that the driver's current layout matches. DumpObject lists fields through reflection for
 * ToString and tracing.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using static ALBELOR.Sys.WinApi;

namespace ALBELOR.Sys
{
    public class DeviceMode
    {
        /// <summary>
        /// When filled through Load this holds exactly dmSize + dmDriverExtra bytes; FromBytes
        /// keeps the given array at whatever length it has.
        /// </summary>
        public Byte[] DriverBytes;
        /// <summary>
        /// bytes of DevMode may disagree with what is inside bytes (e.g. constructor DeviceMode(PrinterSettings settings))
        /// </summary>
        [JsonProperty]
        DEVMODE DevMode;
        public string AsHexString()
        {
            return DriverBytes.ByteArrayToHexString(64, false);
        }
        void FromHexString(string data)
        {
            FromBytes(data.HexStringToByteArray());
        }
        void FromBytes(byte[] bytes)
        {
            DriverBytes = bytes;
            // DevMode is re-read from the given bytes so its fields describe them; a buffer
            // shorter than a DEVMODE struct cannot be parsed safely here.
            WithNativePointer(InitDevModeFromPointer);
        }
        /// <summary>
        /// Allocated buffer is device DevMode size
        /// </summary>
        public void WithNativePointer(Action<nint> action)
        {
            DriverBytes.WithNativePointer(action);
        }
        public DeviceMode(string hexString)
        {
            FromHexString(hexString);
        }
        public DeviceMode(byte[] deviceModeBytes)
        {
            FromBytes(deviceModeBytes);
        }
        /// <summary>
        /// Leaves DriverBytes null, so DevModeSize, ToString and SetHdevmodeTo throw until the
        /// bytes are set.
        /// </summary>
        public DeviceMode()
        {
        }
        int DevModeSize => DriverBytes.Length;
        public override string ToString()
        {
            return
                $"DEVMODE[{DevModeSize}] " +
                    String.Join(" ",
                    DumpObject(DevMode)
                    .Select(kvp => $"{kvp.Key}:{kvp.Value}"));
        }
        public static void DumpObject(StringBuilder sb, object obj)
        {
            foreach (var kvp in DumpObject(obj))
            {
                sb.AppendLine(String.Format($"  {kvp.Key}:{kvp.Value}"));
            }
        }
        /// <summary>
        /// Yields public and non-public instance fields lazily, as name/value pairs, in the order
        /// GetFields returns them.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object?>> DumpObject(object obj)
        {
            var fields = obj.GetType().GetFields(
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            foreach (var fi in fields)
            {
                object? val = fi.GetValue(obj);
                var kvp = new KeyValuePair<string, object?>(fi.Name, val);
                yield return kvp;
            }
        }
        public DeviceMode(PrinterSettings printerSettings, PageSettings pageSettings)
        {
            // GetHdevmode hands back a new global handle that the caller owns, so it is unlocked
            // and freed in finally even if Load throws.
            var hDevMode = printerSettings.GetHdevmode(pageSettings);
            var pDevMode = GlobalLock(hDevMode);
            try
            {
                Load(pDevMode);
            }
            finally
            {
                GlobalUnlock(hDevMode);
                GlobalFree(hDevMode);
            }
        }
        public DeviceMode(PrinterSettings settings)
            : this(settings, settings.DefaultPageSettings)
        {
        }
        /// <summary>
        /// Null on either side or unequal lengths count as different, and a start at or past the
        /// end counts as equal. For example, [1,2,3] against [9,2,3] with start 1 returns false.
        /// </summary>
        static bool BytesDiffer(byte[]? bytes1, byte[]? bytes2, int start = 0)
        {
            if (bytes1 == null || bytes2 == null)
            {
                return true;
            }
            else
            {
                if (bytes1.Length != bytes2.Length)
                {
                    return true;
                }
                if (start >= bytes1.Length)
                {
                    return false;
                }
                else
                {
                    for (int i = start; i < bytes1.Length; i++)
                    {
                        if (bytes1[i] != bytes2[i])
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        public void SetHdevmodeTo(PrinterSettings printerSettings, PageSettings pageSettings)
        {
            // Reading the settings' current DEVMODE lets a buffer from another driver or layout be
            // rejected before it is applied.
            var after = new DeviceMode(printerSettings, pageSettings);
            if (after.DevMode.dmSize != DevMode.dmSize)
            {
                throw new Exception($"devmode sizes do not match: {after.DevMode.dmSize} vs {this.DevMode.dmSize}");
            }
            if (after.DevMode.dmDriverExtra != this.DevMode.dmDriverExtra)
            {
                throw new Exception($"devmode driverextra do not match: {after.DevMode.dmDriverExtra} vs {this.DevMode.dmDriverExtra}");
            }
            // Both settings objects get the same handle built from DriverBytes, printer settings
            // first.
            DriverBytes.WithHGlobal(
                hDevMode =>
                {
                    printerSettings.SetHdevmode(hDevMode);
                    pageSettings.SetHdevmode(hDevMode);
                });
        }

        private void ShowDeviceModeDiffs(
            IEnumerable<KeyValuePair<string, object>> oldMode,
            IEnumerable<KeyValuePair<string, object>> newMode)
        {
            var oe = oldMode.GetEnumerator();
            var ne = newMode.GetEnumerator();
            // Pairs are compared by position and the loop stops at the shorter sequence. A pair
            // with a different name or value is traced as old then new.
            while (oe.MoveNext() && ne.MoveNext())
            {
                var okvp = oe.Current;
                var nkvp = ne.Current;
                if (okvp.Key == nkvp.Key && Object.Equals(okvp.Value, nkvp.Value))
                {
                    continue;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine($"{okvp.Key}:{okvp.Value} {nkvp.Key}:{nkvp.Value}");
                }
            }
        }

        private static void DebugPageSettings(string p, PageSettings pagesettings)
        {
            System.Diagnostics.Trace.WriteLine(p + " " + pagesettings.GetHashCode().ToString() + " " + pagesettings.Margins.ToString() + " " + pagesettings.Landscape.ToString() + " " + pagesettings.PrintableArea.ToString());
        }

        public DeviceMode(IntPtr pDevMode)
        {
            Load(pDevMode);
        }
        void Load(IntPtr pDevMode)
        {
            InitDevModeFromPointer(pDevMode);
            // The struct covers only the public part, so the driver-private tail is added. For
            // example, dmSize 220 plus dmDriverExtra 1000 gives a 1220-byte buffer.
            int size = DevMode.dmSize + DevMode.dmDriverExtra;
            DriverBytes = new Byte[size];
            // DevModeSize reads DriverBytes.Length, which now equals size, so the whole block is
            // copied.
            Marshal.Copy(pDevMode, DriverBytes, 0, DevModeSize);
        }

        private void InitDevModeFromPointer(IntPtr pDevMode)
        {
            // Reads only the fixed DEVMODE fields from the pointer; the extra driver bytes stay
            // only in DriverBytes.
            DevMode = (DEVMODE)Marshal.PtrToStructure(pDevMode, typeof(DEVMODE))!;
        }

        string DeviceName => DevMode.dmDeviceName;
    }
}
