/*
 * Declares a parser flag bit and a Cdecl init delegate that native code can call with a reference
 * to the parser context.
 */
using System.Runtime.InteropServices;
using ALBELOR.AV.Interop.Util;

namespace ALBELOR.AV.Interop.Codec
{
    public enum PARSER_FLAG
    {
        PARSER_FLAG_COMPLETE_FRAMES = 0x0001
    }

    /// <summary>
    /// AVCodecParser.parser_init
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int ParserInitCallback(ref AVCodecParserContext pAVCodecParserContext);

}
