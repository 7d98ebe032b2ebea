/*
 * Mirrors a native format list: count, int array, reference count and back-references, all kept
 * private.
 */
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Filter
{
    [Exclude]
    public unsafe struct AVFilterFormats
    {
        private uint format_count;
        private int* formats;
        private uint refcount;
        private AVFilterFormats*** refs;
    }
}
