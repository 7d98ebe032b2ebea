namespace ALBELOR.Sys
{
    /// <summary>
    /// Marks a text that holds one value per language.
    /// </summary>
    public interface ILocalizableString
    {
    }
}
