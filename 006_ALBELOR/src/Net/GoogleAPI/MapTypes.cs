namespace ALBELOR.Net.GoogleAPI
{
    /// <summary>
    /// The map view of a maps link (Query).
    /// </summary>
    public enum MapTypes
    {
        Map,
        Satellite,
        Hybrid,
        Terrain
    }
}
