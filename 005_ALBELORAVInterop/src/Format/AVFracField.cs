/*
 * Two structs with identical layouts of three 64-bit fields, in the order val, num, den.
 */
namespace ALBELOR.AV.Interop.Format
{
    public struct AVFrac
    {
        public long val;

        public long num;

        public long den;
    }

    public struct FFFrac
    {
        public long val;

        public long num;

        public long den;
    }
}
