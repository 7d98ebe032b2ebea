/*
 * Implementers expose the raw native memory of a sink parameter block.
 */
namespace ALBELOR.AV.Interop.Filter
{
    public unsafe interface ISinkParams
    {
        void* Native { get; }
    }
}
