namespace ALBELOR.Net.GoogleAPI
{
    /// <summary>
    /// A place the Google services take as a parameter: an Address or a Location. Code is the text
    /// sent for it, e.g. "Main+Street+5,10115+Berlin" or "52.52,13.405".
    /// </summary>
    public interface Position
    {
        string Code { get; }
    }
}
