/*
 * Numbers the supported languages; Netherlands is an alias sharing Dutch's value 6.
 */
namespace ALBELOR.Sys
{
    public enum Languages
    {
        None,
        German, English, French, Spanish, Italian, Dutch = 6, Czech, Slovak, Portuguese, Russian,
        Korean,Japanese,Chinese,
        Netherlands = 6
    }
}
