namespace ALBELOR.Net.GoogleAPI
{
    /// <summary>
    /// The output parameter of a maps link (Query); Blank sends none.
    /// </summary>
    public enum OutputFormats
    {
        Blank,
        Html,
        JavaScript,
        Kml,
        Nl,
        Embed,
        DragDir,
        GeoRSS
    }
}
