/*
 * Works out the order of day, month and year in a culture's or format's short date pattern and,
 * from that order, produces lists of .NET date format strings for parsing typed-in dates. The
 * order is read from the pattern, either from letter runs or from the parts between separators.
 * The generator then combines the long and short forms of each component with several separators.
 * Two public caches hold the generated lists, keyed by culture or by format string. Each cache
 * factory turns the lazy generator into an array, so the generation runs once per call to that
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ALBELOR.Sys
{
    public class DateTimeParsePatterns
    {
        /// <summary>
        /// Member names are exactly the component letters that the pattern readers build, so
        /// Enum.TryParse can map a string such as "DMY" straight to a value.
        /// </summary>
        public enum DateComponentOrder { DMY, MDY, YMD };

        private static string[] dayFormats   = new string[] { "dd", "d" };
        private static string[] monthFormats = new string[] { "MM", "M" };
        private static string[] yearFormats  = new string[] { "yyyy", "yy" };
        private static string[] dayFormatsShort = new string[] { "dd" };
        private static string[] monthFormatsShort = new string[] { "MM" };

        /// <summary>
        /// Each table lists the component format choices in reading order; the generator takes the
        /// cross product of its three rows.
        /// </summary>
        private static string[][] DMYComponents      = new string[][] { dayFormats, monthFormats, yearFormats };
        private static string[][] MDYComponents      = new string[][] { monthFormats, dayFormats, yearFormats };
        private static string[][] YMDComponents      = new string[][] { yearFormats, monthFormats, dayFormats };
        /// <summary>
        /// Compact variants use only two-digit day and month, so a run of digits without separators
        /// can be split by position.
        /// </summary>
        private static string[][] DMYComponentsShort = new string[][] { dayFormatsShort, monthFormatsShort, yearFormats };
        private static string[][] MDYComponentsShort = new string[][] { monthFormatsShort, dayFormatsShort, yearFormats};
        private static string[][] YMDComponentsShort = new string[][] { yearFormats, monthFormatsShort, dayFormatsShort};

        public static Cache<CultureInfo, string[]> ShortDates = new Cache<CultureInfo, string[]>(ci => GenerateShortDatePatterns(ci).ToArray());
        public static Cache<string, string[]> PatternsForShortDateFormat = new Cache<string, string[]>(format => GenerateShortDatePatterns(format).ToArray());

        public static readonly char[] Separators = new char[] { '/', '-', '.' };

        public static DateComponentOrder GetOrderForCulture(CultureInfo culture)
        {
            DateTimeFormatInfo df = culture.DateTimeFormat;

            string pattern = df.ShortDatePattern;
            string sep = df.DateSeparator;

            return GetOrderForPattern(pattern, sep);
        }
        /// <summary>
        /// Collapses each run of D, M or Y letters (case-insensitive) into one letter and drops
        /// everything else. For example, "dd.MM.yyyy" gives "DMY". A pattern whose letters give
        /// anything other than the three member names throws, including one where a component
        /// appears twice apart.
        /// </summary>
        public static DateComponentOrder GetOrderForPattern(string pattern)
        {
            StringBuilder sb = new StringBuilder();
            char c = '\0';

            foreach (char p in pattern)
            {
                // Upper-casing means a lowercase 'm' is read as month as well.
                char uc = char.ToUpperInvariant(p);
                switch (uc)
                {
                    case 'D':
                    case 'M':
                    case 'Y':
                        if (uc != c)
                        {
                            sb.Append(uc);
                            c = uc;
                        }
                        break;
                    default:
                        continue;
                }
            }
            string s = sb.ToString();
            if (!Enum.TryParse<DateComponentOrder>(s, out var o))
                throw new Exception("cannot parse " + pattern + " => " + s);

            return o;
        }
        /// <summary>
        /// Splits on the separator and on spaces, keeps the first three parts and takes their first
        /// letters. For example, "M/d/yyyy" with "/" gives "M", "d", "yyyy", which becomes "MDY".
        /// If there are fewer than three parts, the parse fails and an exception is thrown.
        /// </summary>
        public static DateComponentOrder GetOrderForPattern(string pattern, string separator)
        {
            string s = string.Join(string.Empty, pattern.Split(new string[] { separator, " " }, StringSplitOptions.RemoveEmptyEntries).Take(3).Select(p => char.ToUpper(p[0])));

            if (!Enum.TryParse<DateComponentOrder>(s, out var o))
                throw new Exception("cannot parse " + pattern + " => " + s);

            return o;
        }
        private static IEnumerable<string> GenerateShortDatePatterns(CultureInfo culture)
        {
            return GenerateShortDatePatterns(GetOrderForCulture(culture), culture.DateTimeFormat.DateSeparator);
        }

        private static IEnumerable<string> GenerateShortDatePatterns(string pattern) 
        {
            string sep = GetSeparatorFromPattern(pattern);
            return GenerateShortDatePatterns(GetOrderForPattern(pattern, sep), sep);
        }

        /// <summary>
        /// The first of '/', '-' or '.' found in the pattern counts as its separator; a pattern
        /// without any of them throws.
        /// </summary>
        private static string GetSeparatorFromPattern(string pattern)
        {
            int i = pattern.IndexOfAny(Separators);
            if (i < 0)
                throw new Exception("invalid short date pattern " + pattern + " without any of " + string.Join(string.Empty, Separators));

            return pattern[i].ToString();
        }
        /// <summary>
        /// Yields patterns lazily. The given separator comes first, then a space, then the other
        /// built-in separators. With "." and DMY, it starts "dd.MM.yyyy", "dd.MM.yy", "dd.M.yyyy".
        /// Each separator gives 2×2×2 = 8 patterns, so a separator in Separators gives 32, followed
        /// by the compact ones.
        /// </summary>
        private static IEnumerable<string> GenerateShortDatePatterns(DateComponentOrder order, string separator)
        {
            string[][] components;
            string[][] componentsShort;

            switch (order)
            {
                case DateComponentOrder.DMY:
                    components = DMYComponents;
                    componentsShort = DMYComponentsShort;
                    break;
                case DateComponentOrder.MDY:
                    components = MDYComponents;
                    componentsShort = MDYComponentsShort;
                    break;
                case DateComponentOrder.YMD:
                    components = YMDComponents;
                    componentsShort = YMDComponentsShort;
                    break;
                default:
                    throw new Exception("unknown order " + order.ToString());
            }
            foreach (string sep in new string[] { separator, " " }.Concat(Separators.Select(s=>s.ToString()).Where(s=>s != separator)))
            {
                foreach (string c1 in components[0])
                {
                    foreach (string c2 in components[1])
                    {
                        foreach (string c3 in components[2])
                        {
                            yield return c1 + sep + c2 + sep + c3;
                        }
                    }
                }
            }

            // Despite the name sep, this loop variable holds the first compact component. The
            // result is components joined without a separator, e.g. "ddMMyyyy" and "ddMMyy" for
            // DMY.
            foreach (string sep in componentsShort[0])
            {
                foreach (string c1 in componentsShort[1])
                {
                    foreach (string c2 in componentsShort[2])
                    {
                        yield return sep + c1 + c2;
                    }
                }
            }

        }
    }
}
