namespace ALBELOR.CSS
{
    /// <summary>
    /// A part of a rule: a declaration, a nested rule, or a Style whose rules are reused.
    /// </summary>
    public interface IRulePart
    {
    }
}
