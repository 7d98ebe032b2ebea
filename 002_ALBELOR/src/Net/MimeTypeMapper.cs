namespace ALBELOR.Net
{
    /// <summary>
    /// Mime types by file name or extension, from the MimeTypesMap table.
    /// </summary>
    public static class MimeTypeMapper
    {
        /// <summary>
        /// Unknown extensions give application/octet-stream.
        /// </summary>
        public static string GetMimeType(string fileNameOrExtension)
        {
            return HeyRed.Mime.MimeTypesMap.GetMimeType(fileNameOrExtension);
        }

        public static bool IsVideo(string mimeType)
        {
            return mimeType != null && mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase);
        }
    }
}
