/*
 * Parses day, month and year text with optional "." or "," separators and expands two-digit years.
 * It checks month and day ranges against the real calendar and can rewrite the input as
 * zero-padded day.month.year.
 */
using System;
using System.Text.RegularExpressions;

namespace ALBELOR.UI.Validator {
    public class DateTimeValidator {
        private static Regex _Regex;

        static DateTimeValidator() {
            // The pattern is not anchored, so it matches anywhere in the text. Because the digit
            // groups are greedy, "010175" splits into day 01, month 01 and year 75.
            _Regex = new Regex(@"(?<Day>\d{1,2})(?<Delimiter1>[.,]{0,1})(?<Month>\d{1,2})(?<Delimiter2>[.,]{0,1})(?<Year>(?:\d{4}|\d{2}))");
        }

        /// <summary>
        /// A null string becomes empty and gives ERROR. After a match, the string is rewritten with
        /// the expanded year even when the check fails, so "1.2.75" comes back as "01.02.1975" when
        /// the current century base is 2000.
        /// </summary>
        public static ValidationResult Validate(ref String validationString) {
            if (validationString == null) {
                validationString = string.Empty;
            }
            if (validationString == string.Empty) {
                return ValidationResult.ERROR;
            }
            else {
                if (_Regex.IsMatch(validationString)) {
                    Match m = _Regex.Match(validationString);
                    Int32 day = Int32.Parse(m.Groups["Day"].Value);
                    String delimiter1 = m.Groups["Delimiter1"].Value;
                    Int32 month = Int32.Parse(m.Groups["Month"].Value);
                    String delimiter2 = m.Groups["Delimiter1"].Value;
                    Int32 year = Int32.Parse(m.Groups["Year"].Value);

                    ValidationResult vali = DateTimeValidator.CheckDateTime(ref day, ref month, ref year);
                    validationString = day.ToString("00") + "." + month.ToString("00") + "." + year.ToString("00");

                    return vali;
                }
                else {                    
                    return ValidationResult.ERROR;
                }
            }
        }

        /// <summary>
        /// Checks only the pattern, not the ranges, so "99.99.99" passes here.
        /// </summary>
        public bool IsDateTime(String datetimeString) {
            if (datetimeString == null || datetimeString == string.Empty) {
                return false;
            }
            else {
                if (_Regex.IsMatch(datetimeString)) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gives DateTime.MinValue for empty text, text that does not match, or impossible values.
        /// </summary>
        public static DateTime GetDateTime(String datetimeString) {
            if (datetimeString == null || datetimeString == string.Empty) {
                return DateTime.MinValue;
            }
            else {
                if (_Regex.IsMatch(datetimeString)) {
                    Match m = _Regex.Match(datetimeString);
                    Int32 day = Int32.Parse(m.Groups["Day"].Value);
                    String delimiter1 = m.Groups["Delimiter1"].Value;
                    Int32 month = Int32.Parse(m.Groups["Month"].Value);
                    String delimiter2 = m.Groups["Delimiter1"].Value;
                    Int32 year = Int32.Parse(m.Groups["Year"].Value);

                    ValidationResult vali = DateTimeValidator.CheckDateTime(ref day, ref month, ref year);
                    // Compares by name because each OK or ERROR access creates a new object, so a
                    // reference comparison would never match.
                    if (vali.ResultName == "ok") {
                        return new DateTime(year, month, day);
                    }
                    else {
                        return DateTime.MinValue;
                    }
                }
                else {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Two-digit years are placed by a pivot. With a century base of 2000, 75 becomes 1975 and
        /// 50 becomes 2050. Years already given as four digits are kept.
        /// </summary>
        public static ValidationResult CheckDateTime(ref Int32 day, ref Int32 month, ref Int32 year) {

            if (year < 100) {
                Int32 baseval = DateTime.Now.Year / 100 * 100;
                if (year > 50) {
                    year = baseval + year - 100; // past
                }
                else {
                    year = baseval + year; // future ...
                }
            }
            if (month > 12 || month < 1) {
                return ValidationResult.ERROR;
            }
            // The day is checked after the year is expanded, so DaysInMonth accounts for leap
            // years.
            Int32 daysInMonth = DateTime.DaysInMonth(year, month);
            if (day > daysInMonth || day < 1) {
                return ValidationResult.ERROR;
            }
            else {
                return ValidationResult.OK;
            }
        }
    }

    /// <summary>
    /// Results are told apart only by ResultName; "ok" and "error" are the values the static
    /// properties produce.
    /// </summary>
    public class ValidationResult {
        private String _ResultName;

        public static ValidationResult OK {
            get { return new ValidationResult("ok"); }
        }

        public static ValidationResult ERROR {
            get { return new ValidationResult("error"); }
        }

        public String ResultName {
            get { return _ResultName; }
        }

        public ValidationResult() {
            _ResultName = string.Empty;
        }

        public ValidationResult(String name) {
            _ResultName = name;
        }
    }
}
