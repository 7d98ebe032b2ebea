/*
 * No explicit values are given, so the members are 0 to 3 in declaration order.
 */
namespace ALBELOR.AV.Interop.Format
{
    public enum AVPacketSideDataType
    {
        AV_PKT_DATA_PALETTE,
        AV_PKT_DATA_NEW_EXTRADATA,
        AV_PKT_DATA_PARAM_CHANGE,
        AV_PKT_DATA_H263_MB_INFO
    }
}
