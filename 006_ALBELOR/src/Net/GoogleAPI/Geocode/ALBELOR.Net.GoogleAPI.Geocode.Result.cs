namespace ALBELOR.Net.GoogleAPI.Geocode
{
    /// <summary>
    /// One geocoding result, the owner that AddressComponent and Geometry point back to.
    /// </summary>
    public class Result
    {
    }
}
