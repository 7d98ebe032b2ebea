namespace ALBELOR.AV.Interop.Format
{
    /// <summary>
    /// The members have no explicit values, so they take 0, 1 and 2 from their order. Inserting a
    /// member changes the later values.
    /// </summary>
    public enum AVDurationEstimationMethod
    {
        AVFMT_DURATION_FROM_PTS,    //< Duration accurately estimated from PTSes 
        AVFMT_DURATION_FROM_STREAM, //< Duration estimated from a stream with a known duration 
        AVFMT_DURATION_FROM_BITRATE, //< Duration estimated from bitrate (less accurate) 
    }
}
