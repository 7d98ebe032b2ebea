/*
 * Converts DateTime values to and from text for HTML inputs, hiding the default DateTime, and
 * accepts dates typed as digits without separators.
 */
using System;
using System.Globalization;

using ALBELOR.Sys;

namespace ALBELOR.UI.React
{
    public static class InputFormatExtensions
    {
        // datetime to HTML input' string 
        public static string ToInput(this DateTime dateTime, string format = null, IFormatProvider provider = null, bool showDefault = false)
        {
            // The default DateTime gives null unless showDefault is set, so an unset value shows
            // as an empty input.
            if (!showDefault)
            {
                if (dateTime == default(DateTime))
                    return null;
            }

            // With neither format nor provider, the current culture's short date form is used.
            if (format == null && provider == null)
                return dateTime.ToShortDateString();

            return dateTime.ToString(format, provider);
        }

        // HTML input string to Datetime
        public static DateTime FromInput(this string val)
        {
            return DateTimeConverter.ParseWithoutSeparator(val);
        }
    }

    // converters

    public class DateTimeConverter : PropertyConverter
    {
        /// <summary>
        /// Returns the default DateTime for null or blank input. Text that DateTime.TryParse
        /// rejects is rebuilt from its character positions with the current culture's separators,
        /// and text that still fails throws.
        /// </summary>
        public static DateTime ParseWithoutSeparator(string val)
        {
            var val2 = val?.Trim().ToLower();

            if (String.IsNullOrEmpty(val2))
                return default(DateTime);

            DateTime dateTime;

            if (DateTime.TryParse(val2, out dateTime))
                return dateTime;

            var l = val2.Length;

            // Six or ten characters are read as having a two-digit year, and "20" is inserted
            // after the first four.
            if (l == 6 || l == 10)
            {
                val2 = val2.Substring(0, 4) + "20" + val2.Substring(4);
                l = val2.Length;
            }

            // For example, "AABBCCDDEE" (10 characters) becomes "AABB20CCDDEE" and then
            // "AA/BB/20CC DD:EE", with '/' and ':' standing for the culture's date and time
            // separators.
            if (l == 8 || l >= 12)
            {
                var di = CultureInfo.CurrentCulture.DateTimeFormat;
                var val3 = val2.Substring(0, 2) + di.DateSeparator + val2.Substring(2, 2) + di.DateSeparator + val2.Substring(4, 4);

                if (l > 8)
                {
                    val3 += " " + val2.Substring(8, 2) + di.TimeSeparator + val2.Substring(10);
                }

                val2 = val3;
            }

            if (DateTime.TryParse(val2, out dateTime))
                return dateTime;

            throw new Exception("cannot parse " + val + " as datetime");
        }

        public bool HideDefaultDate = true;

        public DateTimeConverter(){}
        /// <summary>
        /// Shared instance using the default setting, which hides the default date.
        /// </summary>
        public static readonly DateTimeConverter Date = new DateTimeConverter();

        public override object ConvertFromString(string s)
        {
            return ParseWithoutSeparator(s);
        }

        public override string ConvertToString(object instance)
        {
            var datetime = (DateTime)instance;

            // When HideDefaultDate is set, the default DateTime converts to null rather than to a
            // date string.
            if (HideDefaultDate)
            {
                if (datetime == default(DateTime))
                    return null;
            }

            return datetime.ToShortDateString();
        }
    }
}
