/*
 * Converts text to and from HTML character references using three lookup tables. Each table is
 * built on the first read of its private property and then kept in a static field, so later calls
 * reuse it. HTML2String decodes by calling String.Replace once for each key of its table, so the
 * output of one replacement is visible to every key applied after it. String2UnicodeHTML and
 * String2NamedHTML encode one character at a time: each UTF-16 char is looked up as a
 * one-character string and either replaced by the table value or copied. None of the three methods
 * needs another to run first, and all three return null when given null.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Class with HTML encoding tables and methods
    /// Use HTML2String to convert special HTML characters
    /// Use String2UnicodeHTML to convert any unicode character to &#000; format (too heavy)
    /// Use String2NamedHTML to convert any unicode character to HTML text format (most recommended)
    /// </summary>
    public static class HTMLEncoding
    {
        /// <summary>
        /// Cache for the decoding table. It stays null until HTML2StringDictionary is first read
        /// and then holds the filled dictionary. Nothing in this class clears or changes it
        /// afterwards.
        /// </summary>
        private static Dictionary<string, string> _HTML2StringDictionary = null;
        /// <summary>
        /// Builds and returns the table that HTML2String walks through. Each key is reference text
        /// such as "&amp;#60;", "&amp;lt;" or "&amp;amp;Auml;", and each value is the one-character
        /// string it stands for. Several keys can share a value: '&lt;' is reached from both
        /// "&amp;#60;" and "&amp;lt;".
        /// </summary>
        private static Dictionary<string, string> HTML2StringDictionary
        {
            // Reading this property has a side effect only the first time, when it fills the cache
            // field.
            get
            {
                // Only the first read enters this block. Later reads skip it and return the same
                // instance, so the entries are built once per process.
                if (_HTML2StringDictionary == null)
                {
                    // Dictionary.Add throws ArgumentException on a repeated key, so every key
                    // added below has to be unique. This is why the numeric ranges are split
                    // around the codes that also get a named form.
                    _HTML2StringDictionary = new Dictionary<string, string>();
                    // Codes 1 to 6 get both an unpadded and a zero-padded key. For i = 5 that
                    // gives "&#5;" and "&#05;", both mapping to the character with code 5. Code 0
                    // is not included.
                    for (int i = 1; i < 7; i++)
                    {
                        // The loop counter doubles as the character code, so i = 3 yields the
                        // character whose code is 3.
                        char c = (char)i;
                        // The "0" format writes the number without padding, so i = 3 gives the key
                        // "&#3;".
                        _HTML2StringDictionary.Add("&#" + i.ToString("0") + ";", (c).ToString());
                        // The "00" format pads to two digits, so i = 3 gives "&#03;". This is the
                        // same form String2UnicodeHTML writes for codes below 10, so its output
                        // for these codes decodes again.
                        _HTML2StringDictionary.Add("&#" + i.ToString("00") + ";", (c).ToString());
                    }
                    // Codes 7 to 9 repeat the unpadded and padded pair from the loop above,
                    // written out one per line. Code 9 also gets a third, named key.
                    _HTML2StringDictionary.Add("&#7;", '\u0007'.ToString());
                    _HTML2StringDictionary.Add("&#07;", '\u0007'.ToString());
                    _HTML2StringDictionary.Add("&#8;", '\u0008'.ToString());
                    _HTML2StringDictionary.Add("&#08;", '\u0008'.ToString());
                    _HTML2StringDictionary.Add("&#9;", '\u0009'.ToString());
                    _HTML2StringDictionary.Add("&#09;", '\u0009'.ToString());
                    // "&tab;" is one more way to reach the tab character, next to "&#9;" and
                    // "&#09;".
                    _HTML2StringDictionary.Add("&tab;", '\u0009'.ToString());
                    // From 10 upward the "00" format already yields two digits, so each code has
                    // only one numeric key. "&#010;" and similar three-digit forms are not
                    // decoded.
                    _HTML2StringDictionary.Add("&#10;", '\n'.ToString());
                    // Vertical tab, form feed and carriage return each have exactly one key here,
                    // in the two-digit form.
                    _HTML2StringDictionary.Add("&#11;", '\v'.ToString());
                    _HTML2StringDictionary.Add("&#12;", '\f'.ToString());
                    // Together with "&#10;" above, a line break written as "&#13;&#10;" decodes to
                    // the two characters "\r\n".
                    _HTML2StringDictionary.Add("&#13;", '\r'.ToString());
                    // The range stops at 33 because 34 is added below together with "&quot;".
                    // Adding it in the loop too would throw a duplicate-key exception.
                    for (int i = 14; i < 34; i++)
                    {
                        // Same pattern as the first loop. i = 14 gives the key "&#14;", and i = 32
                        // gives "&#32;", whose value is a single space.
                        char c = (char)i;
                        // Every i in 14 to 33 already has two digits, so the "00" format adds no
                        // padding here.
                        _HTML2StringDictionary.Add("&#" + i.ToString("00") + ";", (c).ToString());
                    }
                    // The double quote gets its numeric and named keys side by side, so "&#34;"
                    // and "&quot;" both decode to '"'. The named form is the one String2NamedHTML
                    // writes.
                    _HTML2StringDictionary.Add("&#34;", '"'.ToString());
                    _HTML2StringDictionary.Add("&quot;", '"'.ToString());
                    // This covers 35 to 37 only. 38 and 39 follow, 39 with its named form
                    // "&apos;"; "&amp;" comes last.
                    for (int i = 35; i < 38; i++)
                    {
                        // For example, i = 35 gives "&#35;" mapping to "#", and i = 37 gives
                        // "&#37;" mapping to "%".
                        char c = (char)i;
                        _HTML2StringDictionary.Add("&#" + i.ToString("00") + ";", (c).ToString());
                    }
                    // "&#38;" decodes to a bare ampersand. Because the Replace passes run one
                    // after another, that '&' can join the text after it to form a new reference.
                    // Whether that reference is decoded too depends on whether its key is applied
                    // later: "&#38;lt;" first becomes "&lt;", and it becomes "<" only if the
                    // "&lt;" key comes later in the enumeration.
                    _HTML2StringDictionary.Add("&#38;", '&'.ToString());
                    // The apostrophe has both "&#39;" and "&apos;". The named key matches what
                    // String2NamedHTML writes for this character.
                    _HTML2StringDictionary.Add("&#39;", '\''.ToString());
                    _HTML2StringDictionary.Add("&apos;", '\''.ToString());
                    // This covers 40 to 59. 60 to 62 are added by hand so that "&lt;" and "&gt;"
                    // can sit next to their numeric forms.
                    for (int i = 40; i < 60; i++)
                    {
                        // For example, i = 40 gives "&#40;" mapping to "(", i = 48 gives "&#48;"
                        // mapping to the digit "0", and i = 59 gives "&#59;" mapping to ";".
                        char c = (char)i;
                        // Each key carries its own trailing semicolon, so "&#4;" cannot match
                        // inside "&#40;": after the "4" the longer form has "0", not ";".
                        _HTML2StringDictionary.Add("&#" + i.ToString("00") + ";", (c).ToString());
                    }
                    // "&lt;" and "&gt;" are the names String2NamedHTML writes for '<' and '>'.
                    // Text encoded there comes back through these keys.
                    _HTML2StringDictionary.Add("&#60;", '<'.ToString());
                    _HTML2StringDictionary.Add("&lt;", '<'.ToString());
                    // The equals sign has only the numeric key "&#61;" and no named form.
                    _HTML2StringDictionary.Add("&#61;", '='.ToString());
                    _HTML2StringDictionary.Add("&#62;", '>'.ToString());
                    _HTML2StringDictionary.Add("&gt;", '>'.ToString());
                    // Only 63 and 64 are added here. Numeric codes from 65 to 129 have no key, so
                    // text such as "&#65;" is left unchanged.
                    for (int i = 63; i < 65; i++)
                    {
                        // i = 63 gives "&#63;" mapping to "?", and i = 64 gives "&#64;" mapping to
                        // "@".
                        char c = (char)i;
                        // Both codes already have two digits, so the key text equals the plain
                        // decimal number.
                        _HTML2StringDictionary.Add("&#" + i.ToString("00") + ";", (c).ToString());
                    }

                    // Each of these numeric codes maps to the character with the same code value.
                    // For example, "&#130;" gives (char)0x82. The text is not reinterpreted
                    // through any other code page.
                    _HTML2StringDictionary.Add("&#130;", ((char)0x0082).ToString());
                    // All values in this short list lie between 0x80 and 0x9F, so each decoded
                    // result is a single char in that range.
                    _HTML2StringDictionary.Add("&#131;", ((char)0x0083).ToString());
                    _HTML2StringDictionary.Add("&#132;", ((char)0x0084).ToString());
                    _HTML2StringDictionary.Add("&#133;", ((char)0x0085).ToString());
                    // The list jumps from 133 to 145. Codes 134 to 144 and 151 to 159 have no key,
                    // so text such as "&#140;" is left as it is.
                    _HTML2StringDictionary.Add("&#145;", ((char)0x0091).ToString());
                    _HTML2StringDictionary.Add("&#146;", ((char)0x0092).ToString());
                    _HTML2StringDictionary.Add("&#147;", ((char)0x0093).ToString());
                    _HTML2StringDictionary.Add("&#148;", ((char)0x0094).ToString());
                    _HTML2StringDictionary.Add("&#149;", ((char)0x0095).ToString());
                    _HTML2StringDictionary.Add("&#150;", ((char)0x0096).ToString());

                    // From 160 to 255, every code has a numeric key and a named key, and the cast
                    // value equals the decimal code. For example, 160 is 0xA0, so "&#160;" and
                    // "&nbsp;" both give (char)0xA0. String2UnicodeHTML writes "&#160;" and
                    // String2NamedHTML writes "&nbsp;", so output from either encoder for this
                    // range decodes back here.
                    _HTML2StringDictionary.Add("&#160;", ((char)0x00A0).ToString()); _HTML2StringDictionary.Add("&nbsp;", ((char)0x00A0).ToString());
                    _HTML2StringDictionary.Add("&#161;", ((char)0x00A1).ToString()); _HTML2StringDictionary.Add("&iexcl;", ((char)0x00A1).ToString());
                    _HTML2StringDictionary.Add("&#162;", ((char)0x00A2).ToString()); _HTML2StringDictionary.Add("&cent;", ((char)0x00A2).ToString());
                    _HTML2StringDictionary.Add("&#163;", ((char)0x00A3).ToString()); _HTML2StringDictionary.Add("&pound;", ((char)0x00A3).ToString());
                    _HTML2StringDictionary.Add("&#164;", ((char)0x00A4).ToString()); _HTML2StringDictionary.Add("&curren;", ((char)0x00A4).ToString());
                    _HTML2StringDictionary.Add("&#165;", ((char)0x00A5).ToString()); _HTML2StringDictionary.Add("&yen;", ((char)0x00A5).ToString());
                    _HTML2StringDictionary.Add("&#166;", ((char)0x00A6).ToString()); _HTML2StringDictionary.Add("&brvbar;", ((char)0x00A6).ToString());
                    _HTML2StringDictionary.Add("&#167;", ((char)0x00A7).ToString()); _HTML2StringDictionary.Add("&sect;", ((char)0x00A7).ToString());
                    _HTML2StringDictionary.Add("&#168;", ((char)0x00A8).ToString()); _HTML2StringDictionary.Add("&uml;", ((char)0x00A8).ToString());
                    // Example: "&copy;" and "&#169;" both become (char)0xA9, because 0xA9 is 169.
                    _HTML2StringDictionary.Add("&#169;", ((char)0x00A9).ToString()); _HTML2StringDictionary.Add("&copy;", ((char)0x00A9).ToString());
                    _HTML2StringDictionary.Add("&#170;", ((char)0x00AA).ToString()); _HTML2StringDictionary.Add("&ordf;", ((char)0x00AA).ToString());
                    _HTML2StringDictionary.Add("&#171;", ((char)0x00AB).ToString()); _HTML2StringDictionary.Add("&laquo;", ((char)0x00AB).ToString());
                    _HTML2StringDictionary.Add("&#172;", ((char)0x00AC).ToString()); _HTML2StringDictionary.Add("&not;", ((char)0x00AC).ToString());
                    _HTML2StringDictionary.Add("&#173;", ((char)0x00AD).ToString()); _HTML2StringDictionary.Add("&shy;", ((char)0x00AD).ToString());
                    _HTML2StringDictionary.Add("&#174;", ((char)0x00AE).ToString()); _HTML2StringDictionary.Add("&reg;", ((char)0x00AE).ToString());
                    _HTML2StringDictionary.Add("&#175;", ((char)0x00AF).ToString()); _HTML2StringDictionary.Add("&macr;", ((char)0x00AF).ToString());
                    // "&deg;" and "&#176;" give (char)0xB0, since 0xB0 is 176.
                    _HTML2StringDictionary.Add("&#176;", ((char)0x00B0).ToString()); _HTML2StringDictionary.Add("&deg;", ((char)0x00B0).ToString());
                    _HTML2StringDictionary.Add("&#177;", ((char)0x00B1).ToString()); _HTML2StringDictionary.Add("&plusmn;", ((char)0x00B1).ToString());
                    _HTML2StringDictionary.Add("&#178;", ((char)0x00B2).ToString()); _HTML2StringDictionary.Add("&sup2;", ((char)0x00B2).ToString());
                    _HTML2StringDictionary.Add("&#179;", ((char)0x00B3).ToString()); _HTML2StringDictionary.Add("&sup3;", ((char)0x00B3).ToString());
                    _HTML2StringDictionary.Add("&#180;", ((char)0x00B4).ToString()); _HTML2StringDictionary.Add("&acute;", ((char)0x00B4).ToString());
                    _HTML2StringDictionary.Add("&#181;", ((char)0x00B5).ToString()); _HTML2StringDictionary.Add("&micro;", ((char)0x00B5).ToString());
                    _HTML2StringDictionary.Add("&#182;", ((char)0x00B6).ToString()); _HTML2StringDictionary.Add("&para;", ((char)0x00B6).ToString());
                    _HTML2StringDictionary.Add("&#183;", ((char)0x00B7).ToString()); _HTML2StringDictionary.Add("&middot;", ((char)0x00B7).ToString());
                    _HTML2StringDictionary.Add("&#184;", ((char)0x00B8).ToString()); _HTML2StringDictionary.Add("&cedil;", ((char)0x00B8).ToString());
                    _HTML2StringDictionary.Add("&#185;", ((char)0x00B9).ToString()); _HTML2StringDictionary.Add("&sup1;", ((char)0x00B9).ToString());
                    _HTML2StringDictionary.Add("&#186;", ((char)0x00BA).ToString()); _HTML2StringDictionary.Add("&ordm;", ((char)0x00BA).ToString());
                    _HTML2StringDictionary.Add("&#187;", ((char)0x00BB).ToString()); _HTML2StringDictionary.Add("&raquo;", ((char)0x00BB).ToString());
                    // The three fraction names each map to a single character: "&frac14;" to 0xBC,
                    // "&frac12;" to 0xBD and "&frac34;" to 0xBE.
                    _HTML2StringDictionary.Add("&#188;", ((char)0x00BC).ToString()); _HTML2StringDictionary.Add("&frac14;", ((char)0x00BC).ToString());
                    _HTML2StringDictionary.Add("&#189;", ((char)0x00BD).ToString()); _HTML2StringDictionary.Add("&frac12;", ((char)0x00BD).ToString());
                    _HTML2StringDictionary.Add("&#190;", ((char)0x00BE).ToString()); _HTML2StringDictionary.Add("&frac34;", ((char)0x00BE).ToString());
                    _HTML2StringDictionary.Add("&#191;", ((char)0x00BF).ToString()); _HTML2StringDictionary.Add("&iquest;", ((char)0x00BF).ToString());
                    // Capital and small letters use names that differ only in case, such as
                    // "&Agrave;" here and "&agrave;" further down. Keys are compared ordinally, so
                    // both can live in the same dictionary without clashing.
                    _HTML2StringDictionary.Add("&#192;", ((char)0x00C0).ToString()); _HTML2StringDictionary.Add("&Agrave;", ((char)0x00C0).ToString());
                    _HTML2StringDictionary.Add("&#193;", ((char)0x00C1).ToString()); _HTML2StringDictionary.Add("&Aacute;", ((char)0x00C1).ToString());
                    _HTML2StringDictionary.Add("&#194;", ((char)0x00C2).ToString()); _HTML2StringDictionary.Add("&Acirc;", ((char)0x00C2).ToString());
                    _HTML2StringDictionary.Add("&#195;", ((char)0x00C3).ToString()); _HTML2StringDictionary.Add("&Atilde;", ((char)0x00C3).ToString());
                    // The extra "&amp;Auml;" key maps an escaped form of the entity straight to
                    // the letter. The same pattern is repeated for the other umlaut letters and
                    // for sharp s.
                    _HTML2StringDictionary.Add("&#196;", ((char)0x00C4).ToString()); _HTML2StringDictionary.Add("&amp;Auml;", ((char)0x00C4).ToString()); _HTML2StringDictionary.Add("&Auml;", ((char)0x00C4).ToString());
                    _HTML2StringDictionary.Add("&#197;", ((char)0x00C5).ToString()); _HTML2StringDictionary.Add("&Aring;", ((char)0x00C5).ToString());
                    _HTML2StringDictionary.Add("&#198;", ((char)0x00C6).ToString()); _HTML2StringDictionary.Add("&AElig;", ((char)0x00C6).ToString());
                    _HTML2StringDictionary.Add("&#199;", ((char)0x00C7).ToString()); _HTML2StringDictionary.Add("&Ccedil;", ((char)0x00C7).ToString());
                    _HTML2StringDictionary.Add("&#200;", ((char)0x00C8).ToString()); _HTML2StringDictionary.Add("&Egrave;", ((char)0x00C8).ToString());
                    _HTML2StringDictionary.Add("&#201;", ((char)0x00C9).ToString()); _HTML2StringDictionary.Add("&Eacute;", ((char)0x00C9).ToString());
                    _HTML2StringDictionary.Add("&#202;", ((char)0x00CA).ToString()); _HTML2StringDictionary.Add("&Ecirc;", ((char)0x00CA).ToString());
                    _HTML2StringDictionary.Add("&#203;", ((char)0x00CB).ToString()); _HTML2StringDictionary.Add("&amp;Euml;", ((char)0x00CB).ToString()); _HTML2StringDictionary.Add("&Euml;", ((char)0x00CB).ToString());
                    _HTML2StringDictionary.Add("&#204;", ((char)0x00CC).ToString()); _HTML2StringDictionary.Add("&Igrave;", ((char)0x00CC).ToString());
                    _HTML2StringDictionary.Add("&#205;", ((char)0x00CD).ToString()); _HTML2StringDictionary.Add("&Iacute;", ((char)0x00CD).ToString());
                    _HTML2StringDictionary.Add("&#206;", ((char)0x00CE).ToString()); _HTML2StringDictionary.Add("&Icirc;", ((char)0x00CE).ToString());
                    _HTML2StringDictionary.Add("&#207;", ((char)0x00CF).ToString()); _HTML2StringDictionary.Add("&amp;Iuml;", ((char)0x00CF).ToString()); _HTML2StringDictionary.Add("&Iuml;", ((char)0x00CF).ToString());
                    // "&ETH;" and "&eth;" are separate keys. 0xD0 is the capital letter and 0xF0
                    // the small one.
                    _HTML2StringDictionary.Add("&#208;", ((char)0x00D0).ToString()); _HTML2StringDictionary.Add("&ETH;", ((char)0x00D0).ToString());
                    _HTML2StringDictionary.Add("&#209;", ((char)0x00D1).ToString()); _HTML2StringDictionary.Add("&Ntilde;", ((char)0x00D1).ToString());
                    _HTML2StringDictionary.Add("&#210;", ((char)0x00D2).ToString()); _HTML2StringDictionary.Add("&Ograve;", ((char)0x00D2).ToString());
                    _HTML2StringDictionary.Add("&#211;", ((char)0x00D3).ToString()); _HTML2StringDictionary.Add("&Oacute;", ((char)0x00D3).ToString());
                    _HTML2StringDictionary.Add("&#212;", ((char)0x00D4).ToString()); _HTML2StringDictionary.Add("&Ocirc;", ((char)0x00D4).ToString());
                    _HTML2StringDictionary.Add("&#213;", ((char)0x00D5).ToString()); _HTML2StringDictionary.Add("&Otilde;", ((char)0x00D5).ToString());
                    _HTML2StringDictionary.Add("&#214;", ((char)0x00D6).ToString()); _HTML2StringDictionary.Add("&amp;Ouml;", ((char)0x00D6).ToString()); _HTML2StringDictionary.Add("&Ouml;", ((char)0x00D6).ToString());
                    _HTML2StringDictionary.Add("&#215;", ((char)0x00D7).ToString()); _HTML2StringDictionary.Add("&times;", ((char)0x00D7).ToString());
                    _HTML2StringDictionary.Add("&#216;", ((char)0x00D8).ToString()); _HTML2StringDictionary.Add("&Oslash;", ((char)0x00D8).ToString());
                    _HTML2StringDictionary.Add("&#217;", ((char)0x00D9).ToString()); _HTML2StringDictionary.Add("&Ugrave;", ((char)0x00D9).ToString());
                    _HTML2StringDictionary.Add("&#218;", ((char)0x00DA).ToString()); _HTML2StringDictionary.Add("&Uacute;", ((char)0x00DA).ToString());
                    _HTML2StringDictionary.Add("&#219;", ((char)0x00DB).ToString()); _HTML2StringDictionary.Add("&Ucirc;", ((char)0x00DB).ToString());
                    _HTML2StringDictionary.Add("&#220;", ((char)0x00DC).ToString()); _HTML2StringDictionary.Add("&amp;Uuml;", ((char)0x00DC).ToString()); _HTML2StringDictionary.Add("&Uuml;", ((char)0x00DC).ToString());
                    _HTML2StringDictionary.Add("&#221;", ((char)0x00DD).ToString()); _HTML2StringDictionary.Add("&Yacute;", ((char)0x00DD).ToString());
                    // "&THORN;" gives 0xDE and its small form "&thorn;" gives 0xFE. Decoding keeps
                    // the case of the name.
                    _HTML2StringDictionary.Add("&#222;", ((char)0x00DE).ToString()); _HTML2StringDictionary.Add("&THORN;", ((char)0x00DE).ToString());
                    // This escaped sharp-s key has no trailing semicolon, so it matches wherever
                    // that prefix appears, including inside "&amp;szlig;".
                    _HTML2StringDictionary.Add("&#223;", ((char)0x00DF).ToString()); _HTML2StringDictionary.Add("&amp;szlig", ((char)0x00DF).ToString()); _HTML2StringDictionary.Add("&szlig;", ((char)0x00DF).ToString());
                    // The small letters start here. Each one sits 0x20 above its capital
                    // counterpart, for example 0xE0 against 0xC0.
                    _HTML2StringDictionary.Add("&#224;", ((char)0x00E0).ToString()); _HTML2StringDictionary.Add("&agrave;", ((char)0x00E0).ToString());
                    _HTML2StringDictionary.Add("&#225;", ((char)0x00E1).ToString()); _HTML2StringDictionary.Add("&aacute;", ((char)0x00E1).ToString());
                    _HTML2StringDictionary.Add("&#226;", ((char)0x00E2).ToString()); _HTML2StringDictionary.Add("&acirc;", ((char)0x00E2).ToString());
                    _HTML2StringDictionary.Add("&#227;", ((char)0x00E3).ToString()); _HTML2StringDictionary.Add("&atilde;", ((char)0x00E3).ToString());
                    _HTML2StringDictionary.Add("&#228;", ((char)0x00E4).ToString()); _HTML2StringDictionary.Add("&amp;auml;", ((char)0x00E4).ToString()); _HTML2StringDictionary.Add("&auml;", ((char)0x00E4).ToString());
                    _HTML2StringDictionary.Add("&#229;", ((char)0x00E5).ToString()); _HTML2StringDictionary.Add("&aring;", ((char)0x00E5).ToString());
                    _HTML2StringDictionary.Add("&#230;", ((char)0x00E6).ToString()); _HTML2StringDictionary.Add("&aelig;", ((char)0x00E6).ToString());
                    _HTML2StringDictionary.Add("&#231;", ((char)0x00E7).ToString()); _HTML2StringDictionary.Add("&ccedil;", ((char)0x00E7).ToString());
                    _HTML2StringDictionary.Add("&#232;", ((char)0x00E8).ToString()); _HTML2StringDictionary.Add("&egrave;", ((char)0x00E8).ToString());
                    // Example: "&eacute;" and "&#233;" both decode to (char)0xE9, since 0xE9 is
                    // 233.
                    _HTML2StringDictionary.Add("&#233;", ((char)0x00E9).ToString()); _HTML2StringDictionary.Add("&eacute;", ((char)0x00E9).ToString());
                    _HTML2StringDictionary.Add("&#234;", ((char)0x00EA).ToString()); _HTML2StringDictionary.Add("&ecirc;", ((char)0x00EA).ToString());
                    _HTML2StringDictionary.Add("&#235;", ((char)0x00EB).ToString()); _HTML2StringDictionary.Add("&amp;euml;", ((char)0x00EB).ToString()); _HTML2StringDictionary.Add("&euml;", ((char)0x00EB).ToString());
                    _HTML2StringDictionary.Add("&#236;", ((char)0x00EC).ToString()); _HTML2StringDictionary.Add("&igrave;", ((char)0x00EC).ToString());
                    _HTML2StringDictionary.Add("&#237;", ((char)0x00ED).ToString()); _HTML2StringDictionary.Add("&iacute;", ((char)0x00ED).ToString());
                    _HTML2StringDictionary.Add("&#238;", ((char)0x00EE).ToString()); _HTML2StringDictionary.Add("&icirc;", ((char)0x00EE).ToString());
                    _HTML2StringDictionary.Add("&#239;", ((char)0x00EF).ToString()); _HTML2StringDictionary.Add("&amp;iuml;", ((char)0x00EF).ToString()); _HTML2StringDictionary.Add("&iuml;", ((char)0x00EF).ToString());
                    _HTML2StringDictionary.Add("&#240;", ((char)0x00F0).ToString()); _HTML2StringDictionary.Add("&eth;", ((char)0x00F0).ToString());
                    _HTML2StringDictionary.Add("&#241;", ((char)0x00F1).ToString()); _HTML2StringDictionary.Add("&ntilde;", ((char)0x00F1).ToString());
                    _HTML2StringDictionary.Add("&#242;", ((char)0x00F2).ToString()); _HTML2StringDictionary.Add("&ograve;", ((char)0x00F2).ToString());
                    _HTML2StringDictionary.Add("&#243;", ((char)0x00F3).ToString()); _HTML2StringDictionary.Add("&oacute;", ((char)0x00F3).ToString());
                    _HTML2StringDictionary.Add("&#244;", ((char)0x00F4).ToString()); _HTML2StringDictionary.Add("&ocirc;", ((char)0x00F4).ToString());
                    _HTML2StringDictionary.Add("&#245;", ((char)0x00F5).ToString()); _HTML2StringDictionary.Add("&otilde;", ((char)0x00F5).ToString());
                    _HTML2StringDictionary.Add("&#246;", ((char)0x00F6).ToString()); _HTML2StringDictionary.Add("&amp;ouml;", ((char)0x00F6).ToString()); _HTML2StringDictionary.Add("&ouml;", ((char)0x00F6).ToString());
                    _HTML2StringDictionary.Add("&#247;", ((char)0x00F7).ToString()); _HTML2StringDictionary.Add("&divide;", ((char)0x00F7).ToString());
                    _HTML2StringDictionary.Add("&#248;", ((char)0x00F8).ToString()); _HTML2StringDictionary.Add("&oslash;", ((char)0x00F8).ToString());
                    _HTML2StringDictionary.Add("&#249;", ((char)0x00F9).ToString()); _HTML2StringDictionary.Add("&ugrave;", ((char)0x00F9).ToString());
                    _HTML2StringDictionary.Add("&#250;", ((char)0x00FA).ToString()); _HTML2StringDictionary.Add("&uacute;", ((char)0x00FA).ToString());
                    _HTML2StringDictionary.Add("&#251;", ((char)0x00FB).ToString()); _HTML2StringDictionary.Add("&ucirc;", ((char)0x00FB).ToString());
                    _HTML2StringDictionary.Add("&#252;", ((char)0x00FC).ToString()); _HTML2StringDictionary.Add("&amp;uuml;", ((char)0x00FC).ToString()); _HTML2StringDictionary.Add("&uuml;", ((char)0x00FC).ToString());
                    _HTML2StringDictionary.Add("&#253;", ((char)0x00FD).ToString()); _HTML2StringDictionary.Add("&yacute;", ((char)0x00FD).ToString());
                    _HTML2StringDictionary.Add("&#254;", ((char)0x00FE).ToString()); _HTML2StringDictionary.Add("&thorn;", ((char)0x00FE).ToString());
                    // 0xFF is the last code in the single-byte block. Like the other umlaut
                    // letters, it also has the escaped "&amp;yuml;" key.
                    _HTML2StringDictionary.Add("&#255;", ((char)0x00FF).ToString()); _HTML2StringDictionary.Add("&amp;yuml;", ((char)0x00FF).ToString()); _HTML2StringDictionary.Add("&yuml;", ((char)0x00FF).ToString());

                    // 8364 is the decimal value of 0x20AC (8192 + 172), so the numeric key and the
                    // character agree. Both encoders write one of these two keys for the euro
                    // sign.
                    _HTML2StringDictionary.Add("&#8364;", ((char)0x20AC).ToString()); _HTML2StringDictionary.Add("&euro;", ((char)0x20AC).ToString());
                    // Last, so an escaped entity such as "&amp;lt;" becomes "&lt;" and not "<".
                    _HTML2StringDictionary.Add("&amp;", '&'.ToString());
                }
                // Every call returns the same instance, filled once by the block above.
                return _HTML2StringDictionary;
            }
        }
        /// <summary>
        /// Convert HTML codes to text
        /// </summary>
        /// <param name="htmlvalue">HTML text</param>
        /// <returns></returns>
        public static string HTML2String(string htmlvalue)
        {
            // Null is returned as it came. An empty string runs through every Replace unchanged
            // and comes back as "".
            if (htmlvalue == null) return htmlvalue;
            // Keys are applied one at a time, in the order the dictionary enumerates them, and
            // each Replace scans the whole current string. Decoding therefore costs one pass per
            // key. Example: "a&lt;b&gt;" becomes "a<b>" after the "&lt;" and "&gt;" passes, while
            // every other key leaves it untouched.
            foreach (KeyValuePair<string, string> item in HTML2StringDictionary)
            {
                // String.Replace is ordinal and case-sensitive. "&Auml;" and "&auml;" are separate
                // keys that give different letters, and "&AUML;" is not decoded at all.
                htmlvalue = htmlvalue.Replace(item.Key, item.Value);
            }
            // Text that matches no key, such as "&#65;" or "&hellip;", stays as it is in the
            // result.
            return htmlvalue;
        }

        /// <summary>
        /// Cache for the numeric encoding table. It stays null until String2UnicodeHTMLDictionary
        /// is first read.
        /// </summary>
        private static Dictionary<string, string> _String2UnicodeHTMLDictionary = null;
        /// <summary>
        /// Maps one-character strings to decimal references. The keys are single characters, so the
        /// encoder looks them up with c.ToString().
        /// </summary>
        private static Dictionary<string, string> String2UnicodeHTMLDictionary
        {
            get
            {
                // Same build-once pattern as the decoding table. The first read fills the field,
                // and later reads return it directly.
                if (_String2UnicodeHTMLDictionary == null)
                {
                    // The key sets 1 to 64, 120 to 255 and the euro sign do not overlap, so none
                    // of the Add calls below can throw for a duplicate.
                    _String2UnicodeHTMLDictionary = new Dictionary<string, string>();
                    // Codes 1 to 64 are written with at least two digits. For example, 9 becomes
                    // "&#09;" and 64 becomes "&#64;". Letters and other characters from 65 to 119
                    // have no entry and pass through as they are.
                    for (int i = 1; i < 65; i++)
                    {
                        // The loop counter is the character code, so i = 38 gives '&'.
                        char c = (char)i;
                        // For example, i = 9 gives "&#09;" and i = 38 gives "&#38;". Code 0 is not
                        // a key, so a NUL character is copied unchanged.
                        _String2UnicodeHTMLDictionary.Add(c.ToString(), "&#" + i.ToString("00") + ";");
                    }
                    // Codes 120 to 255 are written with at least three digits. For example, 120
                    // becomes "&#120;" and 233 becomes "&#233;". Because the loop starts at 120,
                    // lowercase x, y and z and the characters up to 127 are encoded, while the
                    // rest of the alphabet is not.
                    for (int i = 120; i < 256; i++)
                    {
                        // Characters from 65 to 119 are skipped because this loop starts at 120.
                        // Capital letters, digits above '@' and most small letters therefore come
                        // through as plain text.
                        char c = (char)i;
                        // For example, i = 120 gives "&#120;" and i = 255 gives "&#255;". Every i
                        // here has three digits, so the "000" format never pads.
                        _String2UnicodeHTMLDictionary.Add(c.ToString(), "&#" + i.ToString("000") + ";");
                    }
                    // The euro sign is written as "&#8364;", the decimal form of 0x20AC. Other
                    // characters above 255 have no entry and are copied unchanged.
                    _String2UnicodeHTMLDictionary.Add(((char)0x20AC).ToString(), "&#8364;");
                }
                // Returns the cached instance, so the encoder's two lookups per character do not
                // rebuild the table.
                return _String2UnicodeHTMLDictionary;
            }
        }
        /// <summary>
        /// Convert string to unicode HTML
        /// </summary>
        /// <param name="stringvalue"></param>
        /// <returns></returns>
        public static string String2UnicodeHTML(string stringvalue)
        {
            // Null is returned unchanged.
            if (stringvalue == null) return stringvalue;

            // result starts as null and is assigned only inside the loop, so an empty input string
            // returns null, not "". In C#, adding a string to null gives that string, so the first
            // character needs no special case.
            string result = null;
            // foreach walks UTF-16 code units. A character outside the Basic Multilingual Plane
            // arrives as two surrogate halves, neither of which is a key, so both are copied
            // unchanged.
            foreach (char c in stringvalue)
            {
                string value = c.ToString();
                // ContainsKey guards the indexer, which would throw KeyNotFoundException for a
                // missing key. The property is read twice per character but builds its table only
                // on the first read.
                if (String2UnicodeHTMLDictionary.ContainsKey(value)) value = String2UnicodeHTMLDictionary[value];
                // Example: "A\tx" gives 'A' unchanged, the tab as "&#09;" and 'x' as "&#120;", so
                // the result is "A&#09;&#120;".
                result += value;
            }
            // The result holds each input character either as its reference or as itself, in the
            // original order.
            return result;
        }

        /// <summary>
        /// Cache for the named encoding table. It stays null until String2NamedHTMLDictionary is
        /// first read.
        /// </summary>
        private static Dictionary<string, string> _String2NamedHTMLDictionary = null;
        /// <summary>
        /// Maps one-character strings to named references. Characters without an entry are left to
        /// the caller, which copies them unchanged.
        /// </summary>
        private static Dictionary<string, string> String2NamedHTMLDictionary
        {
            get
            {
                // Filled only on the first read, like the other two tables.
                if (_String2NamedHTMLDictionary == null)
                {
                    // Keys are single characters, so the five ASCII keys, the 160 to 255 block and
                    // the euro sign cannot collide on Add.
                    _String2NamedHTMLDictionary = new Dictionary<string, string>();
                     
                    // Ampersand is one of these keys. Because each input character is looked up
                    // only once, the "&" inside an entity produced for another character is never
                    // turned into "&amp;".
                    _String2NamedHTMLDictionary.Add("\"", "&quot;");
                    // Text that already holds a reference is escaped again. For example, the input
                    // "&lt;" becomes "&amp;lt;".
                    _String2NamedHTMLDictionary.Add("&", "&amp;");
                    // The apostrophe is written as "&apos;" here. The decoding table maps that
                    // same name back to the apostrophe.
                    _String2NamedHTMLDictionary.Add("'", "&apos;");
                    // '<' and '>' become "&lt;" and "&gt;". Together with '"', '&' and the
                    // apostrophe, these five are the only characters below 160 that this table
                    // changes.
                    _String2NamedHTMLDictionary.Add("<", "&lt;");
                    _String2NamedHTMLDictionary.Add(">", "&gt;");
                    
                    // Codes 160 to 255 get the same names the decoding table uses. For example,
                    // (char)0xA0 becomes "&nbsp;", which HTML2String maps back to (char)0xA0.
                    _String2NamedHTMLDictionary.Add(((char)0x00A0).ToString(), "&nbsp;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A1).ToString(), "&iexcl;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A2).ToString(), "&cent;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A3).ToString(), "&pound;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A4).ToString(), "&curren;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A5).ToString(), "&yen;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A6).ToString(), "&brvbar;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A7).ToString(), "&sect;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A8).ToString(), "&uml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00A9).ToString(), "&copy;");
                    _String2NamedHTMLDictionary.Add(((char)0x00AA).ToString(), "&ordf;");
                    _String2NamedHTMLDictionary.Add(((char)0x00AB).ToString(), "&laquo;");
                    _String2NamedHTMLDictionary.Add(((char)0x00AC).ToString(), "&not;");
                    _String2NamedHTMLDictionary.Add(((char)0x00AD).ToString(), "&shy;");
                    _String2NamedHTMLDictionary.Add(((char)0x00AE).ToString(), "&reg;");
                    _String2NamedHTMLDictionary.Add(((char)0x00AF).ToString(), "&macr;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B0).ToString(), "&deg;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B1).ToString(), "&plusmn;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B2).ToString(), "&sup2;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B3).ToString(), "&sup3;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B4).ToString(), "&acute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B5).ToString(), "&micro;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B6).ToString(), "&para;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B7).ToString(), "&middot;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B8).ToString(), "&cedil;");
                    _String2NamedHTMLDictionary.Add(((char)0x00B9).ToString(), "&sup1;");
                    _String2NamedHTMLDictionary.Add(((char)0x00BA).ToString(), "&ordm;");
                    _String2NamedHTMLDictionary.Add(((char)0x00BB).ToString(), "&raquo;");
                    _String2NamedHTMLDictionary.Add(((char)0x00BC).ToString(), "&frac14;");
                    _String2NamedHTMLDictionary.Add(((char)0x00BD).ToString(), "&frac12;");
                    _String2NamedHTMLDictionary.Add(((char)0x00BE).ToString(), "&frac34;");
                    _String2NamedHTMLDictionary.Add(((char)0x00BF).ToString(), "&iquest;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C0).ToString(), "&Agrave;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C1).ToString(), "&Aacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C2).ToString(), "&Acirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C3).ToString(), "&Atilde;");
                    // 0xC4 becomes "&Auml;", and its small form 0xE4 becomes "&auml;" further
                    // down. The two names differ only in case, and decoding compares them
                    // case-sensitively.
                    _String2NamedHTMLDictionary.Add(((char)0x00C4).ToString(), "&Auml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C5).ToString(), "&Aring;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C6).ToString(), "&AElig;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C7).ToString(), "&Ccedil;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C8).ToString(), "&Egrave;");
                    _String2NamedHTMLDictionary.Add(((char)0x00C9).ToString(), "&Eacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00CA).ToString(), "&Ecirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00CB).ToString(), "&Euml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00CC).ToString(), "&Igrave;");
                    _String2NamedHTMLDictionary.Add(((char)0x00CD).ToString(), "&Iacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00CE).ToString(), "&Icirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00CF).ToString(), "&Iuml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D0).ToString(), "&ETH;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D1).ToString(), "&Ntilde;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D2).ToString(), "&Ograve;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D3).ToString(), "&Oacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D4).ToString(), "&Ocirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D5).ToString(), "&Otilde;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D6).ToString(), "&Ouml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D7).ToString(), "&times;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D8).ToString(), "&Oslash;");
                    _String2NamedHTMLDictionary.Add(((char)0x00D9).ToString(), "&Ugrave;");
                    _String2NamedHTMLDictionary.Add(((char)0x00DA).ToString(), "&Uacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00DB).ToString(), "&Ucirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00DC).ToString(), "&Uuml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00DD).ToString(), "&Yacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00DE).ToString(), "&THORN;");
                    // Sharp s has only the small-letter name "&szlig;". It decodes through the
                    // "&szlig;" key, not through the escaped form without a semicolon.
                    _String2NamedHTMLDictionary.Add(((char)0x00DF).ToString(), "&szlig;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E0).ToString(), "&agrave;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E1).ToString(), "&aacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E2).ToString(), "&acirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E3).ToString(), "&atilde;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E4).ToString(), "&auml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E5).ToString(), "&aring;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E6).ToString(), "&aelig;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E7).ToString(), "&ccedil;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E8).ToString(), "&egrave;");
                    _String2NamedHTMLDictionary.Add(((char)0x00E9).ToString(), "&eacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00EA).ToString(), "&ecirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00EB).ToString(), "&euml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00EC).ToString(), "&igrave;");
                    _String2NamedHTMLDictionary.Add(((char)0x00ED).ToString(), "&iacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00EE).ToString(), "&icirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00EF).ToString(), "&iuml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F0).ToString(), "&eth;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F1).ToString(), "&ntilde;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F2).ToString(), "&ograve;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F3).ToString(), "&oacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F4).ToString(), "&ocirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F5).ToString(), "&otilde;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F6).ToString(), "&ouml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F7).ToString(), "&divide;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F8).ToString(), "&oslash;");
                    _String2NamedHTMLDictionary.Add(((char)0x00F9).ToString(), "&ugrave;");
                    _String2NamedHTMLDictionary.Add(((char)0x00FA).ToString(), "&uacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00FB).ToString(), "&ucirc;");
                    _String2NamedHTMLDictionary.Add(((char)0x00FC).ToString(), "&uuml;");
                    _String2NamedHTMLDictionary.Add(((char)0x00FD).ToString(), "&yacute;");
                    _String2NamedHTMLDictionary.Add(((char)0x00FE).ToString(), "&thorn;");
                    // 0xFF, the last code in the single-byte block, becomes "&yuml;".
                    _String2NamedHTMLDictionary.Add(((char)0x00FF).ToString(), "&yuml;");
                    // The euro sign is the one entry outside the single-byte range. It pairs with
                    // the "&euro;" key in the decoding table.
                    _String2NamedHTMLDictionary.Add(((char)0x20AC).ToString(), "&euro;");

                }
                // Returns the cached instance, so each encode call reuses the same table.
                return _String2NamedHTMLDictionary;
            }
        }
        /// <summary>
        /// Convert string to named HTML (apostrophe ' cannot be inserted in HTML)
        /// </summary>
        /// <param name="stringvalue"></param>
        /// <returns></returns>
        public static string String2NamedHTML(string stringvalue)
        {
            // Null is returned unchanged.
            if (stringvalue == null) return stringvalue;

            // As in String2UnicodeHTML, result starts as null and an empty input string returns
            // null.
            string result = null;
            // Each character is looked up on its own, so the output has no overlapping
            // replacements. An input of "<é" becomes "&lt;&eacute;".
            foreach (char c in stringvalue)
            {
                // Each UTF-16 code unit is handled on its own. Characters with no entry, such as
                // 'A', a tab, or any code from 0x100 up other than the euro sign, are copied as
                // they are.
                string value = c.ToString();

                // ContainsKey prevents a KeyNotFoundException from the indexer for characters the
                // table does not cover.
                if (String2NamedHTMLDictionary.ContainsKey(value)) value = String2NamedHTMLDictionary[value];

                // Each step appends either the named reference or the original character, so the
                // output is never shorter than the input.
                result += value;
            }
            // Example: "Tom & Jerry's" becomes "Tom &amp; Jerry&apos;s", and HTML2String maps both
            // references back.
            return result;
        }
    }

}
