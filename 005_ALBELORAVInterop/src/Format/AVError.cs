/*
 * Names integer result codes. OK is zero and every listed error is negative; an unlisted int cast
 * to this enum keeps its raw number.
 */
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Format
{
    [Exclude]
    public enum AVError
    {
        [Exclude]
        OK = 0,
        AVERROR_UNKNOWN = -1,
        AVERROR_IO = -2,
        AVERROR_NUMEXPECTED = -3,
        AVERROR_INVALIDDATA = -4,
        AVERROR_NOMEM = -5,
        AVERROR_NOFMT = -6,
        AVERROR_NOTSUPP = -7,
        ENOSYS = -38,
        AVERROR_EOF = -0x20464F45, // tag 'E','O','F',' '
    }
}
