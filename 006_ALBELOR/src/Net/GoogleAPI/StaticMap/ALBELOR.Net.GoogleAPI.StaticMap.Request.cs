namespace ALBELOR.Net.GoogleAPI.StaticMap
{
    /// <summary>
    /// Fetches map and icon images.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Loads the image at url; the timeout is in seconds. Any failure gives null.
        /// </summary>
        public static ALBELOR.Imaging.Image CallImage(string url, int timeout)
        {
            // The chart requests load their images the same way.
            return Chart.QRCode.CallImage(url, timeout);
        }
    }
}
