/*
 * Stores a text as an array of language–value pairs and returns the entry for the current thread's
 * UI culture. SetValue returns either the same instance or a new copy built by Copy or RemoveAt,
 * so it never alters an instance already handed out. Reading asks Local for the current language
 * and falls back to Local's default language. Local maps between Languages values and cultures
 * through LanguageInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace ALBELOR.Sys;

public class LocalizableString(IEnumerable<LocalizableString.LocalizedString> strings) : ILocalizableString, IEnumerable<LocalizableString.LocalizedString> {
    /// <summary>
    /// Copied from the given sequence, so later changes to that sequence do not reach this
    /// instance.
    /// </summary>
    internal LocalizedString[] Strings = [.. strings];

    /// <summary>
    /// A null instance converts to null.
    /// </summary>
    public static implicit operator string(LocalizableString s) => s == null ? null : s.ToString();

    public override string ToString() {
        // Returns null if neither the current nor the default language has a non-empty value.
        return LocalizableStringExtension.GetValue(this, Local.CurrentLanguage, Local.DefaultLanguage);
    }

    /// <summary>
    /// The first two letters of each language name in brackets, then the first entry's value:
    /// English "Hi" and German "Hallo" give "[EnGe]Hi"; no entries give null.
    /// </summary>
    public string GetContent() {
        var count = Strings.Length;
        if (count == 0)
            return null;
        var Content = new StringBuilder();
        Content.Append('[');
        for (var i = 0; i < count; i++)
            Content.Append(Strings[i].Language.ToString()[..2]);
        Content.Append(']');
        Content.Append(Strings[0].Value);
        return Content.ToString();
    }


    /// <summary>
    /// Copies the entries before and after the index into a new instance one shorter; removing
    /// index 1 of three copies entry 0, then entry 2 into slot 1 (After = 3 - 2 = 1).
    /// </summary>
    internal LocalizableString RemoveAt(int removeAt) {
        var c = Strings.Length;
        LocalizableString Result = new(c - 1);
        if (removeAt > 0) Array.Copy(Strings, Result.Strings, removeAt);
        var After = c - (removeAt + 1);
        if (After > 0) Array.Copy(Strings, removeAt + 1, Result.Strings, removeAt, After);
        return Result;
    }

    /// <summary>
    /// The inc extra slots at the end stay default pairs (None, null) until SetValue fills them.
    /// </summary>
    internal LocalizableString Copy(int inc) {
        var Result = new LocalizableString(Strings.Length + inc);
        Strings.CopyTo(Result.Strings, 0);
        return Result;
    }

    /// <summary>
    /// Creates count default entries, which the callers here overwrite.
    /// </summary>
    [SuppressMessage("Performance", "ALBELOR1010:Improve the entity structure for data performance", Justification = "Internal use only")]
    internal LocalizableString(int count) : this(new LocalizedString[count]) { }


    /// <summary>
    /// Returns the first matching index, or -1 when the language is absent.
    /// </summary>
    internal int IndexOfLanguage(Languages language) {
        for (var i = 0; i < Strings.Length; i++) {
            var str = Strings[i];
            if (str.Language == language)
                return i;
        }
        return -1;
    }

    public IEnumerator<LocalizedString> GetEnumerator() => ((IEnumerable<LocalizedString>)Strings).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => Strings.GetEnumerator();

    /// <summary>
    /// Starts from an empty instance and adds English first, so a given English text is the first
    /// entry, the one GetContent shows; null arguments add nothing.
    /// </summary>
    public static LocalizableString T(
        string en = null, string de = null,
        string nl = null, string es = null, string fr = null, string it = null,
        string pt = null, string ru = null, string cz = null, string sk = null, string ko = null, string ja = null, string zh = null)
    => new LocalizableString(0)
        .SetValue(Languages.English, en)
        .SetValue(Languages.German, de)
        .SetValue(Languages.Dutch, nl)
        .SetValue(Languages.Spanish, es)
        .SetValue(Languages.French, fr)
        .SetValue(Languages.Italian, it)
        .SetValue(Languages.Portuguese, pt)
        .SetValue(Languages.Russian, ru)
        .SetValue(Languages.Czech, cz)
        .SetValue(Languages.Slovak, sk)
        .SetValue(Languages.Korean, ko)
        .SetValue(Languages.Japanese, ja)
        .SetValue(Languages.Chinese, zh);

    [StructLayout(LayoutKind.Auto)]
    public readonly record struct LocalizedString(Languages Language, string Value) {
        public override string ToString() => "[" + Language.ToString() + "]" + Value;
    }
}

public static class LocalizableStringExtension {
    /// <summary>
    /// An empty value for language counts as missing, so the default language is tried.
    /// </summary>
    public static string GetValue(this LocalizableString elem, Languages language, Languages defaultLanguage) {
        var result = elem.GetValue(language);
        if (string.IsNullOrEmpty(result))
            result = elem.GetValue(defaultLanguage);
        return result;
    }

    /// <summary>
    /// Returns the first entry with this language, or null when elem is null or lacks it.
    /// </summary>
    public static string GetValue(this LocalizableString elem, Languages language) {
        if (elem == null)
            return null;
        foreach (var str in elem.Strings)
            if (str.Language == language)
                return str.Value;
        return null;
    }

    /// <summary>
    /// Returns elem itself when nothing changes; otherwise a new instance where a null value
    /// deletes the entry, an existing entry is replaced, or a new language is appended. For
    /// [English, German], setting French appends at index 2; setting German to null yields
    /// [English].
    /// </summary>
    [return: NotNullIfNotNull(nameof(elem)), NotNullIfNotNull(nameof(value))]
    public static LocalizableString SetValue(this LocalizableString elem, Languages language, string value) {
        LocalizableString result;
        int i;
        // With no instance, a null value stays null and any other value starts a one-entry
        // instance.
        if (elem == null) {
            if (value == null)
                return null;
            result = new LocalizableString(1);
            i = 0;
        } else {
            i = elem.IndexOfLanguage(language);
            if (i >= 0) {
                if (elem.Strings[i].Value == value) return elem;
                if (value == null) return elem.RemoveAt(i);
                result = elem.Copy(0);
            } else {
                if (value == null) return elem;
                i = elem.Strings.Length;
                result = elem.Copy(1);
            }
        }
        result.Strings[i] = new(language, value);
        return result;
    }
}

/// <summary>
/// The language of the current thread, taken from its UI culture, and the default language that
/// texts fall back to.
/// </summary>
public static class Local {
    /// <summary>
    /// Shared by all threads; changing it changes the fallback used by ToString and
    /// GetCultureLanguage.
    /// </summary>
    public static Languages DefaultLanguage = Languages.English;

    public static Languages CurrentLanguage {
        // The getter reads only the UI culture; the setter sets both cultures.
        get => GetCultureLanguage(Thread.CurrentThread.CurrentUICulture);
        set => SetCurrentThreadLanguage(value);
    }

    /// <summary>
    /// A culture of a language not in LanguageInfo.List, or none, gives the default language.
    /// </summary>
    public static Languages GetCultureLanguage(CultureInfo culture) {
        if (culture == null)
            return DefaultLanguage;
        // Only the two-letter code is looked up, so regional variants such as fr-FR and fr-CA give
        // the same language.
        var info = LanguageInfo.FromCode(culture.TwoLetterISOLanguageName, false);
        return info?.Language ?? DefaultLanguage;
    }

    public static CultureInfo GetLanguageCulture(Languages language) {
        // None stands for the default language.
        var code = LanguageInfo.LanguageCodeFromLanguage(language == Languages.None ? DefaultLanguage : language);
        return CultureInfo.CreateSpecificCulture(code);
    }

    /// <summary>
    /// Sets both culture and UI culture of the current thread. With lazy set, a thread that already
    /// has this culture is left alone.
    /// </summary>
    public static void SetCurrentThreadCulture(CultureInfo culture, bool lazy) {
        if (culture == null)
            return;
        var thread = Thread.CurrentThread;
        if (lazy && Equals(thread.CurrentCulture, culture) && Equals(thread.CurrentUICulture, culture))
            return;
        thread.CurrentCulture = culture;
        thread.CurrentUICulture = culture;
    }

    public static void SetCurrentThreadLanguage(Languages language) {
        // Lazy, so a thread that already has this culture as both culture and UI culture is not
        // changed.
        SetCurrentThreadCulture(GetLanguageCulture(language), true);
    }
}
