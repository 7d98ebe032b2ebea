namespace ALBELOR.Net.GoogleAPI
{
    /// <summary>
    /// The form of a maps link (Query): a single search, a route or a local search.
    /// </summary>
    public enum QueryForms
    {
        SingleInput,
        Direction,
        Local
    }
}
