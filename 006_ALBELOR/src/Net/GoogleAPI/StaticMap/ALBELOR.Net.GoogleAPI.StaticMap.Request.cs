namespace ALBELOR.Net.GoogleAPI.StaticMap
{
    using System.Net;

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
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout * 1000;
                // The response stays open: GDI+ may read the stream after FromStream.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                System.Drawing.Image image = System.Drawing.Image.FromStream(response.GetResponseStream());
                return new ALBELOR.Imaging.Image(image);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return null;
            }
        }
    }
}
