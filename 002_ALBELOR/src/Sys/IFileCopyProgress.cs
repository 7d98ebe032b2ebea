namespace ALBELOR.Sys
{
    /// <summary>
    /// Byte counts are long, so totals past 2 GB fit; the percent holds whole numbers only.
    /// </summary>
    public interface IFileCopyProgress
    {
        /// <summary>
        /// Get the currently completed percent.
        /// </summary>
        int PercentCompleted { get; }

        /// <summary>
        /// Get the number of bytes already copied.
        /// </summary>
        long BytesCompleted { get; }

        /// <summary>
        /// Get the number of bytes to be copied in all.
        /// </summary>
        long BytesTotal { get; }
    }
}
