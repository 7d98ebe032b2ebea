namespace ALBELOR.Sys
{
    /// <summary>
    /// Writes and reads numbers in any base up to the number of digits given (default 0-9 A-Z).
    /// </summary>
    public static class BaseAnyConverter
    {
        static readonly char[] DefaultDigits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

        /// <summary>
        /// Left-padded with the zero digit to width characters.
        /// </summary>
        public static string ToString(long value, int radix, int width, char[] digits)
        {
            digits ??= DefaultDigits;
            var negative = value < 0;
            var rest = negative ? unchecked((ulong)-value) : (ulong)value;
            var sb = new System.Text.StringBuilder();
            do
            {
                sb.Insert(0, digits[(int)(rest % (ulong)radix)]);
                rest /= (ulong)radix;
            } while (rest > 0);
            while (sb.Length < width)
                sb.Insert(0, digits[0]);
            if (negative)
                sb.Insert(0, '-');
            return sb.ToString();
        }

        /// <summary>
        /// Digits are matched without regard to case; an unknown digit throws.
        /// </summary>
        public static long ToInt64(string text, int radix)
        {
            text = text.Trim();
            var negative = text.StartsWith("-");
            long value = 0;
            foreach (var c in negative ? text.Substring(1) : text)
            {
                var digit = Array.FindIndex(DefaultDigits, d => char.ToUpperInvariant(d) == char.ToUpperInvariant(c));
                if (digit < 0 || digit >= radix)
                    throw new FormatException($"'{c}' is no digit of base {radix}");
                value = value * radix + digit;
            }
            return negative ? -value : value;
        }
    }
}
