/*
 * Carries one received picture: its file name and raw bytes.
 */
namespace ALBELOR.Canon
{
    public class PictureInfo
    {
        public string FileName;
        public byte[] Data;
    }
}
