/*
 * Groups bit values for the format context, the I/O open mode, output format capabilities and
 * packets. FormatSpecificFlags lacks [Flags], so a combined value prints as a plain number.
 */
using System;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Format
{
    public enum FormatSpecificFlags : uint
    {
        AVFMTCTX_NOHEADER = 0x0001
    }

    [Flags]
    public enum IOFlags : uint
    {
        [Exclude]
        None = 0,
        AVIO_FLAG_READ = 1,
        AVIO_FLAG_WRITE = 2,
        /// <summary>
        /// Equals 3; a HasFlag test against it passes only when read and write are both set.
        /// </summary>
        AVIO_FLAG_READ_WRITE = (AVIO_FLAG_READ | AVIO_FLAG_WRITE),
        /// <summary>
        /// Value 8 leaves the value 4 unused in this enum.
        /// </summary>
        AVIO_FLAG_NONBLOCK = 8
    }

    [Flags]
    public enum OutputFormatFlags : uint
    {
        AVFMT_NOFILE = 0x0001,
        AVFMT_NEEDNUMBER = 0x0002,
        AVFMT_SHOW_IDS = 0x0008,
        AVFMT_RAWPICTURE = 0x0020,
        AVFMT_GLOBALHEADER = 0x0040,
        AVFMT_NOTIMESTAMPS = 0x0080,
        AVFMT_GENERIC_INDEX = 0x0100,
        AVFMT_TS_DISCONT = 0x0200,
        AVFMT_VARIABLE_FPS = 0x0400,
        AVFMT_NODIMENSIONS = 0x0800,
        AVFMT_NOSTREAMS = 0x1000
    }

    [Flags]
    [Exclude]
    public enum PacketFlags : uint
    {
        Key = 0x0001
    }
}
