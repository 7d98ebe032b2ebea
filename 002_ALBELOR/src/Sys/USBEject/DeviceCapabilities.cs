/*
 * Declares the same bit-flag device capabilities as the DiskInfo enum, with identical names and
 * values, but as a separate type, so converting between them needs a cast.
 */
using System;

namespace ALBELOR.Sys.USBEject
{
    [Flags]
    public enum DeviceCapabilities
    {
        Unknown = 0x000,
        LockSupported = 0x001,
        EjectSupported = 0x002,
        Removable = 0x004,
        DockDevice = 0x008,
        UniqueId = 0x010,
        SilentInstall = 0x020,
        RawDeviceOk = 0x040,
        SurpriseRemovalOk = 0x080,
        HardwareDisabled = 0x100,
        NonDynamic = 0x200
    }
}
