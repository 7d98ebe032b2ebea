/*
 * Languages a text can be stored in; Netherlands shares Dutch's value.
 */
namespace ALBELOR.Sys;

public enum Languages
{
    None,
    German,
    English,
    French,
    Spanish,
    Italian,
    Dutch,
    Czech,
    Slovak,
    Portuguese,
    Russian,
    Korean,
    Japanese,
    Chinese,
    Netherlands = Dutch
};
