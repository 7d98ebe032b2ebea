/*
 * A list node that embeds the whole packet by value and links on through next.
 */
namespace ALBELOR.AV.Interop.Format
{
    public unsafe struct AVPacketList
    {
        public AVPacket pkt;
        public AVPacketList *next;
    }
}
