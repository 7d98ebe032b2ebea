namespace ALBELOR.UI.Manager
{
    /// <summary>
    /// How a page is scaled to the paper (PageInfo.Scaling).
    /// </summary>
    public enum Scalings
    {
        None = 0
    }
}
