/*
 * Writes objects as JSON text and escapes strings for use inside JSON string literals. Encode lets
 * IJSONizable objects write themselves, writes IList values as bracketed arrays by recursing on
 * each item, and throws for anything else. Escape, with the two hex helpers, turns control and
 * special characters into backslash sequences while copying the other characters in runs.
 */
using System;
using System.Collections;
using System.Text;

namespace ALBELOR.UI.Manager
{
    public class JSON
    {
        public const string EmptyList    = "([])";
        public const string ListObjectStart  = "([";
        public const string ListObjectStop   = "])";
        //-----------------------------------------------------------------------
        public static string Encode(object obj)
        {
            StringBuilder sb = new StringBuilder();
            // Both overloads append to the same builder, so nested IJSONizable values and list
            // items land in one output string.
            Encode(obj, sb);
            return sb.ToString();
        }
        //-----------------------------------------------------------------------
        public static void Encode(object obj, StringBuilder sb)
        {
            // A null top-level object writes nothing at all, while a null list item writes the
            // literal null.
            if (obj == null) return;
            IJSONizable jsonizable = obj as IJSONizable;
            if (jsonizable != null)
            {
                jsonizable.Encode(sb);
                return;
            }
            if (obj is IList list)
            {
                sb.Append('[');
                bool first = true;
                foreach (object o in list)
                {
                    if (first) first = false;
                    else sb.Append(',');
                    if (o == null) sb.Append("null");
                    else Encode(o, sb);
                }
                sb.Append(']');
                return;
            }
            // Strings, numbers and other plain values reach this throw unless they are IJSONizable
            // or IList.
            throw new Exception("cannot jsonize object "+obj);
        }
        //-----------------------------------------------------------------------
        public static char IntToHex(int n)
        {
            // Maps 0 to 15 onto lowercase hex digits: 10 gives 'a' (10 - 10 + 97), 3 gives '3' (3
            // + 48).
            if (n > 9) return (char) (n - 10 + 97);
            return (char)(n + 48);
        }
        //-----------------------------------------------------------------------
        public static string ToCharAsUnicode(char c)
        {
            char w1 = IntToHex((c >> 12) & 0xf);
            char w2 = IntToHex((c >> 8) & 0xf);
            char w3 = IntToHex((c >> 4) & 0xf);
            char w4 = IntToHex(c & 0xf);
            return new string(new[] { '\\', 'u', w1, w2, w3, w4 });
        }
        //-----------------------------------------------------------------------
        public static string Escape(string s)
        {
            // Null comes back as null, and an empty string gives an empty result.
            if (s == null) return s;

            StringBuilder sb = new StringBuilder(s.Length);
            if (s != null)
            {
                char[] charArray = null;
                int runStart = 0;
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    // Only chars below space, at or above 128, backslash or double quote go to the
                    // switch; other chars stay in the current unescaped run.
                    if (c < ' ' || c >= 128 || c == '\\' || c == '"')
                    {
                        string text = c switch
                        {
                            '\t' => "\\t",
                            '\n' => "\\n",
                            '\r' => "\\r",
                            '\f' => "\\f",
                            '\b' => "\\b",
                            '\\' => "\\\\",
                            '\x0085' => "\\u0085",
                            '\x2028' => "\\u2028",
                            '\x2029' => "\\u2029",
                            '\'' => "\\'",
                            '"'  => "\\\"",
                            _    => c <= '\x001f' ? ToCharAsUnicode(c) : null,
                        };
                        // A null result means the char is kept unchanged in the run, which holds
                        // for most chars at or above 128 apart from 0x85, 0x2028 and 0x2029.
                        if (text != null)
                        {
                            // Unescaped runs are copied in one block up to the escaped char;
                            // runStart marks where the next run starts.
                            if (i > runStart)
                            {
                                if (charArray == null)
                                {
                                    // The char array is created only once a run actually has to be
                                    // copied, and then reused.
                                    charArray = s.ToCharArray();
                                }
                                sb.Append(charArray, runStart, i - runStart);
                            }

                            runStart = i + 1;
                            sb.Append(text);
                        }
                    }
                }

                // runStart stays 0 when nothing was escaped, so the input is appended whole.
                if (runStart == 0)
                {
                    sb.Append(s);
                }
                else
                {
                    if (charArray == null)
                    {
                        charArray = s.ToCharArray();
                    }
                    // Copies the tail after the last escaped char; for "a\nb" the output is a,
                    // then \n, then b.
                    sb.Append(charArray, runStart, s.Length - runStart);
                }
            }
            return sb.ToString();
        }

        //-----------------------------------------------------------------------
    }
}
