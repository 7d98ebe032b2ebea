using ALBELOR.AV.Interop.Util;

namespace ALBELOR.AV.Interop.Filter
{
    /// <summary>
    /// The pointer must address a list that ends with AV_PIX_FMT_NONE, because readers scan until
    /// they reach it.
    /// </summary>
    public unsafe struct AVBufferSinkParams
    {
         /// <summary>
        /// pixel_fmts [-AVPixelFormat-1]:
	    /// list of allowed pixel formats, terminated by AV_PIX_FMT_NONE
        /// </summary>
        public AVPixelFormat* pixel_fmts;
    }
}
