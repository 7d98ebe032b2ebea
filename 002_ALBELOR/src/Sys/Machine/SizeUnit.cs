using ALBELOR.Sys.DiskInfo;
using ALBELOR.Sys.USBEject;

#if WINSERVICE
#else
#endif

namespace ALBELOR.Sys.Machine
{
    public enum SizeUnit
    {
        Bytes,
        Kilobytes,
        Megabytes,
        Gigabytes,
        Terabytes
    }

}
