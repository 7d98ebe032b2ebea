using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.Format
{
    /// <summary>
    /// Both fields are private, so the struct can only be filled through native code or reflection.
    /// </summary>
    public struct AVIOInterruptCB
    {
        /// <summary>
        /// jumppointer to function
        /// </summary>
        private System.IntPtr callback;

	    /// <summary>
	    /// Arbitrary context to the callback.
	    /// </summary>
        private System.IntPtr opaque;
    }
}
