/*
 * Describes each supported language with its ISO code, its native and English names and a neutral
 * CultureInfo. The static constructor builds the full list once, so every lookup is a search of
 * that fixed array. Implicit conversions to and from the Languages enum let the two be used
 * interchangeably. None maps to a null LanguageInfo and back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Linq;

namespace ALBELOR.Sys
{
    public class LanguageInfo
    {
        public static LanguageInfo[] List;
        private static bool warnMissingLanguage;
        private static Dictionary<string, CultureInfo> CultureInfoByTwoLetterCode;

        public Languages Language;
        public string Name;
        public string EnglishName;
        public string Code;
        public CultureInfo Culture;

        /// <summary>
        /// Neutral cultures are grouped by two-letter code and only the first of each group is
        /// kept, so the dictionary never gets duplicate keys. Every Languages value except None
        /// must have a case in LanguageCodeFromLanguage and a matching neutral culture. Otherwise
        /// building List throws and the type fails to initialize.
        /// </summary>
        static LanguageInfo()
        {
            warnMissingLanguage = true;

            CultureInfoByTwoLetterCode = new Dictionary<string, CultureInfo>();
            foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.NeutralCultures).GroupBy(c => c.TwoLetterISOLanguageName).Select(g => g.First()).ToArray())
            {
                CultureInfoByTwoLetterCode.Add(ci.TwoLetterISOLanguageName, ci);
            }

            List = ((Languages[])Enum.GetValues(typeof(Languages))).Where(l=>l != Languages.None).Distinct().ToArray().Select(l => new LanguageInfo(l)).ToArray();
        }
        internal LanguageInfo()
        {
        }

        public LanguageInfo(Languages language)
        {
            Language = language;

            string code = LanguageCodeFromLanguage(language);

            if (code == null)
                return;

            // The indexer throws KeyNotFoundException when no neutral culture has this code.
            CultureInfo ci = CultureInfoByTwoLetterCode[code];

            Code = ci.TwoLetterISOLanguageName;
            // Only the first character is upper-cased, following the culture's rules. For example,
            // "deutsch" becomes "Deutsch".
            Name = FirstUpper(ci.NativeName, ci);
            EnglishName = ci.EnglishName;
            Culture = ci;
        }

        public static string LanguageCodeFromLanguage(Languages language)
        {
            switch (language)
            {
                case Languages.German: return "de";
                case Languages.English: return "en";
                case Languages.French: return "fr";
                case Languages.Spanish: return "es";
                case Languages.Italian: return "it";
                case Languages.Dutch: return "nl";
                case Languages.Czech: return "cs";
                case Languages.Slovak: return "sk";
                case Languages.Portuguese: return "pt";
                case Languages.Russian: return "ru";
                case Languages.Korean: return "ko";
                case Languages.Japanese: return "ja";
                case Languages.Chinese: return "zh";
                case Languages.None: return null;
                default: throw new Exception($"invalid language {language}");
            }

        }

        public static implicit operator LanguageInfo(Languages language)
        {
            // None is never in List, so converting None gives null. The first miss in the process
            // is written to Trace, and later misses are not.
            var l = List.FirstOrDefault(l => l.Language == language);
            
            if(l == null && warnMissingLanguage)
            {
                warnMissingLanguage = false;
                Trace.WriteLine($"cannot find languageinfo for {language}");
            }

            return l;
        }

        public static implicit operator Languages(LanguageInfo info)
        {
            return info?.Language ?? Languages.None;
        }

        private static string FirstUpper(string text, CultureInfo culture)
        {
            // An empty text throws, since Substring(0, 1) needs at least one character.
            return text.Substring(0, 1).ToUpper(culture) + text.Substring(1);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The code is compared with the culture's two-letter name, so Czech is found by "cs". When
        /// throwIfNotFound is false, an unknown code returns null.
        /// </summary>
        public static LanguageInfo FromCode(string langCode, bool throwIfNotFound = true)
        {
            LanguageInfo i = List.FirstOrDefault(l => l.Code == langCode);
            if (i == null && throwIfNotFound)
                throw new Exception("cannot find language from code " + langCode);

            return i;
        }
    }
}
