/*
 * Distinct parse modes numbered 0 to 4, with no [Flags] attribute, so they are not meant to be
 * combined.
 */
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Format
{
    public enum AVStreamParseType : uint
    {
        AVSTREAM_PARSE_NONE = 0,
        AVSTREAM_PARSE_FULL = 1,
        AVSTREAM_PARSE_HEADERS = 2,
        AVSTREAM_PARSE_TIMESTAMPS = 3,
        AVSTREAM_PARSE_FULL_ONCE = 4
    }
}
