/*
 * Declares file stream attributes as combinable single-bit flags, with None as zero.
 */
using System;

namespace ALBELOR.Sys.Ntfs
{
    [Flags]
    public enum FileStreamAttributes
    {
        None = 0,
        ModifiedWhenRead = 1,
        ContainsSecurity = 2,
        ContainsProperties = 4,
        Sparse = 8
    }
}
