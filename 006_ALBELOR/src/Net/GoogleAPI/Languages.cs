/*
 * Defines a fixed set of named language values, each pairing an upper-case display name with a
 * short language code, and looks them up by either one. Every static field below is built through
 * the public constructor, which appends the new instance to the shared static List. As a result,
 * List holds all of them in declaration order, with Default first and UNKNOWN last, followed by
 * any instance other code creates later. GetLanguage walks that List and returns the first entry
 * whose name or code matches the given text case-insensitively, or null when nothing matches.
 * ToString gives the name, so the instances read like enum members when turned into text.
 */
namespace ALBELOR.Net.GoogleAPI
{
    #region using ...
    using System;
    using System.Collections.Generic;
    #endregion using ...

    /// <summary>This class help to make sure the right country code is passed along.</summary>
    /// <remarks>See http://code.google.com/apis/maps/faq.html#languagesupport for a list of supported languages</remarks>
    public class Languages
    {
        #region Countries with a class to set as "enum"
        /// <summary>A list of Languages.</summary>
        public static List<Languages> List;

        /// <summary>Defailt</summary>
        public static Languages Default = new Languages("Default", "Default");

        /// <summary>Afrikaans - af</summary>
        public static Languages AFRIKAANS = new Languages("AFRIKAANS", "af");

        /// <summary>Albanian - sq</summary>
        public static Languages ALBANIAN = new Languages("ALBANIAN", "sq");

        /// <summary>Amharic - am</summary>
        public static Languages AMHARIC = new Languages("AMHARIC", "am");

        /// <summary>Arabic - ar</summary>
        public static Languages ARABIC = new Languages("ARABIC", "ar");

        /// <summary>Armenian - hy</summary>
        public static Languages ARMENIAN = new Languages("ARMENIAN", "hy");

        /// <summary>Azerbaijani - az</summary>
        public static Languages AZERBAIJANI = new Languages("AZERBAIJANI", "az");

        /// <summary>Basque - eu</summary>
        public static Languages BASQUE = new Languages("BASQUE", "eu");

        /// <summary>Belarusian - be</summary>
        public static Languages BELARUSIAN = new Languages("BELARUSIAN", "be");

        /// <summary>Bengali - bn</summary>
        public static Languages BENGALI = new Languages("BENGALI", "bn");

        /// <summary>Bihari - bh</summary>
        public static Languages BIHARI = new Languages("BIHARI", "bh");

        /// <summary>Breton - br</summary>
        public static Languages BRETON = new Languages("BRETON", "br");

        /// <summary>Bulgarian - bg</summary>
        public static Languages BULGARIAN = new Languages("BULGARIAN", "bg");

        /// <summary>Burmese - my</summary>
        public static Languages BURMESE = new Languages("BURMESE", "my");

        /// <summary>Catalan - ca</summary>
        public static Languages CATALAN = new Languages("CATALAN", "ca");

        /// <summary>Cherokee - chr</summary>
        public static Languages CHEROKEE = new Languages("CHEROKEE", "chr");

        /// <summary>Chinese - zh</summary>
        public static Languages CHINESE = new Languages("CHINESE", "zh");

        /// <summary>Chinese (Simplified) - zh-CN</summary>
        public static Languages CHINESE_SIMPLIFIED = new Languages("CHINESE (SIMPLIFIED)", "zh-CN");

        /// <summary>Chinese (Traditional) - zh-TW</summary>
        public static Languages CHINESE_TRADITIONAL = new Languages("CHINESE (TRADITIONAL)", "zh-TW");

        /// <summary>Corsican - co</summary>
        public static Languages CORSICAN = new Languages("CORSICAN", "co");

        /// <summary>Croatian - hr</summary>
        public static Languages CROATIAN = new Languages("CROATIAN", "hr");

        /// <summary>Czech - cs</summary>
        public static Languages CZECH = new Languages("CZECH", "cs");

        /// <summary>Danish - da</summary>
        public static Languages DANISH = new Languages("DANISH", "da");

        /// <summary>Dhivehi - dv</summary>
        public static Languages DHIVEHI = new Languages("DHIVEHI", "dv");

        /// <summary>Dutch - nl</summary>
        public static Languages DUTCH = new Languages("DUTCH", "nl");

        /// <summary>English - en</summary>
        public static Languages ENGLISH = new Languages("ENGLISH", "en");

        /// <summary>English (Australian) - en-AU</summary>
        public static Languages ENGLISH_AUSTRALIAN = new Languages("ENGLISH (AUSTRALIAN)", "en-AU");

        /// <summary>English (Great Britain) - en-GB</summary>
        public static Languages ENGLISH_GREATBRITAIN = new Languages("ENGLISH (GREAT BRITAIN)", "en-GB");

        /// <summary>Esperanto - eo</summary>
        public static Languages ESPERANTO = new Languages("ESPERANTO", "eo");

        /// <summary>Estonian - et</summary>
        public static Languages ESTONIAN = new Languages("ESTONIAN", "et");

        /// <summary>Farsi - fa</summary>
        public static Languages FARSI = new Languages("FARSI", "fa");

        /// <summary>Faroese - fo</summary>
        public static Languages FAROESE = new Languages("FAROESE", "fo");

        /// <summary>Filipino - tl</summary>
        public static Languages FILIPINO = new Languages("FILIPINO", "tl");

        /// <summary>Finnish - fi</summary>
        public static Languages FINNISH = new Languages("FINNISH", "fi");

        /// <summary>French - fr</summary>
        public static Languages FRENCH = new Languages("FRENCH", "fr");

        /// <summary>Frisian - fy</summary>
        public static Languages FRISIAN = new Languages("FRISIAN", "fy");

        /// <summary>Galician - gl</summary>
        public static Languages GALICIAN = new Languages("GALICIAN", "gl");

        /// <summary>Georgian - ka</summary>
        public static Languages GEORGIAN = new Languages("GEORGIAN", "ka");

        /// <summary>German - de</summary>
        public static Languages GERMAN = new Languages("GERMAN", "de");

        /// <summary>Greek - el</summary>
        public static Languages GREEK = new Languages("GREEK", "el");

        /// <summary>Gujarati - gu</summary>
        public static Languages GUJARATI = new Languages("GUJARATI", "gu");

        /// <summary>Haitian Creole - ht</summary>
        public static Languages HAITIAN_CREOLE = new Languages("HAITIAN_CREOLE", "ht");

        /// <summary>Hebrew - iw</summary>
        public static Languages HEBREW = new Languages("HEBREW", "iw");

        /// <summary>Hindi - hi</summary>
        public static Languages HINDI = new Languages("HINDI", "hi");

        /// <summary>Hungarian - hu</summary>
        public static Languages HUNGARIAN = new Languages("HUNGARIAN", "hu");

        /// <summary>Icelandic - is</summary>
        public static Languages ICELANDIC = new Languages("ICELANDIC", "is");

        /// <summary>Indonesian - id</summary>
        public static Languages INDONESIAN = new Languages("INDONESIAN", "id");

        /// <summary>Inuktitut - iu</summary>
        public static Languages INUKTITUT = new Languages("INUKTITUT", "iu");

        /// <summary>Irish - ga</summary>
        public static Languages IRISH = new Languages("IRISH", "ga");

        /// <summary>Italian - it</summary>
        public static Languages ITALIAN = new Languages("ITALIAN", "it");

        /// <summary>Japanese - ja</summary>
        public static Languages JAPANESE = new Languages("JAPANESE", "ja");

        /// <summary>Javanese - jw</summary>
        public static Languages JAVANESE = new Languages("JAVANESE", "jw");

        /// <summary>Kannada - kn</summary>
        public static Languages KANNADA = new Languages("KANNADA", "kn");

        /// <summary>Kazakh - kk</summary>
        public static Languages KAZAKH = new Languages("KAZAKH", "kk");

        /// <summary>Khmer - km</summary>
        public static Languages KHMER = new Languages("KHMER", "km");

        /// <summary>Korean - ko</summary>
        public static Languages KOREAN = new Languages("KOREAN", "ko");

        /// <summary>Kurdish - ku</summary>
        public static Languages KURDISH = new Languages("KURDISH", "ku");

        /// <summary>Kyrgyz - ky</summary>
        public static Languages KYRGYZ = new Languages("KYRGYZ", "ky");

        /// <summary>Lao - lo</summary>
        public static Languages LAO = new Languages("LAO", "lo");

        /// <summary>Latin - la</summary>
        public static Languages LATIN = new Languages("LATIN", "la");

        /// <summary>Latvian - lv</summary>
        public static Languages LATVIAN = new Languages("LATVIAN", "lv");

        /// <summary>Lithuanian - lt</summary>
        public static Languages LITHUANIAN = new Languages("LITHUANIAN", "lt");

        /// <summary>Luxembourgish - lb</summary>
        public static Languages LUXEMBOURGISH = new Languages("LUXEMBOURGISH", "lb");

        /// <summary>Macedonian - mk</summary>
        public static Languages MACEDONIAN = new Languages("MACEDONIAN", "mk");

        /// <summary>Malay - ms</summary>
        public static Languages MALAY = new Languages("MALAY", "ms");

        /// <summary>Malayalam - ml</summary>
        public static Languages MALAYALAM = new Languages("MALAYALAM", "ml");

        /// <summary>Maltese - mt</summary>
        public static Languages MALTESE = new Languages("MALTESE", "mt");

        /// <summary>Maori - mi</summary>
        public static Languages MAORI = new Languages("MAORI", "mi");

        /// <summary>Marathi - mr</summary>
        public static Languages MARATHI = new Languages("MARATHI", "mr");

        /// <summary>Mongolian - mn</summary>
        public static Languages MONGOLIAN = new Languages("MONGOLIAN", "mn");

        /// <summary>Nepali - ne</summary>
        public static Languages NEPALI = new Languages("NEPALI", "ne");

        /// <summary>Norwegian - no</summary>
        public static Languages NORWEGIAN = new Languages("NORWEGIAN", "no");

        /// <summary>Norwegian (Nynorsk) - nn</summary>
        public static Languages NORWEGIAN_NYNORSK = new Languages("NORWEGIAN NYNORSK", "nn");

        /// <summary>Occitan - oc</summary>
        public static Languages OCCITAN = new Languages("OCCITAN", "oc");

        /// <summary>Oriya - or</summary>
        public static Languages ORIYA = new Languages("ORIYA", "or");

        /// <summary>Pashto - ps</summary>
        public static Languages PASHTO = new Languages("PASHTO", "ps");

        /// <summary>Persian - fa</summary>
        public static Languages PERSIAN = new Languages("PERSIAN", "fa");

        /// <summary>Polish - pl</summary>
        public static Languages POLISH = new Languages("POLISH", "pl");

        /// <summary>Portuguese - pt</summary>
        public static Languages PORTUGUESE = new Languages("PORTUGUESE", "pt");

        /// <summary>Portuguese (Brazil) - pt-BR</summary>
        public static Languages PORTUGUESE_BRAZIL = new Languages("PORTUGUESE (BRAZIL)", "pt-BR");

        /// <summary>Portuguese (Portugal) - pt-PT</summary>
        public static Languages PORTUGUESE_PORTUGAL = new Languages("PORTUGUESE (PORTUGAL)", "pt-PT");

        /// <summary>Punjabi - pa</summary>
        public static Languages PUNJABI = new Languages("PUNJAB", "pa");

        /// <summary>Quechua - qu</summary>
        public static Languages QUECHUA = new Languages("QUECHUA", "qu");

        /// <summary>Romansch - rm</summary>
        public static Languages ROMANSCH = new Languages("ROMANSCH", "rm");

        /// <summary>Romanian - ro</summary>
        public static Languages ROMANIAN = new Languages("ROMANIAN", "ro");

        /// <summary>Russian - ru</summary>
        public static Languages RUSSIAN = new Languages("RUSSIAN", "ru");

        /// <summary>Sanskrit - sa</summary>
        public static Languages SANSKRIT = new Languages("SANSKRIT", "sa");

        /// <summary>Scots Gaelic - gd</summary>
        public static Languages SCOTS_GAELIC = new Languages("SCOTS_GAELIC", "gd");

        /// <summary>Serbian - sr</summary>
        public static Languages SERBIAN = new Languages("SERBIAN", "sr");

        /// <summary>Sindhi - sd</summary>
        public static Languages SINDHI = new Languages("SINDHI", "sd");

        /// <summary>Sinhalese - si</summary>
        public static Languages SINHALESE = new Languages("SINHALESE", "si");

        /// <summary>Slovak - sk</summary>
        public static Languages SLOVAK = new Languages("SLOVAK", "sk");

        /// <summary>Slovenian - sl</summary>
        public static Languages SLOVENIAN = new Languages("SLOVENIAN", "sl");

        /// <summary>Spanish - es</summary>
        public static Languages SPANISH = new Languages("SPANISH", "es");

        /// <summary>Sundanese - su</summary>
        public static Languages SUNDANESE = new Languages("SUNDANESE", "su");

        /// <summary>Swahili - sw</summary>
        public static Languages SWAHILI = new Languages("SWAHILI", "sw");

        /// <summary>Swedish - sv</summary>
        public static Languages SWEDISH = new Languages("SWEDISH", "sv");

        /// <summary>Syriac - syr</summary>
        public static Languages SYRIAC = new Languages("SYRIAC", "syr");

        /// <summary>Tagalog - tl</summary>
        public static Languages TAGALOG = new Languages("TAGALOG", "tl");

        /// <summary>Tajik - tg</summary>
        public static Languages TAJIK = new Languages("TAJIK", "tg");

        /// <summary>Tamil - ta</summary>
        public static Languages TAMIL = new Languages("TAMIL", "ta");

        /// <summary>Tatar - tt</summary>
        public static Languages TATAR = new Languages("TATAR", "tt");

        /// <summary>Telugu - te</summary>
        public static Languages TELUGU = new Languages("TELUGU", "te");

        /// <summary>Thai - th</summary>
        public static Languages THAI = new Languages("THAI", "th");

        /// <summary>Tibetan - bo</summary>
        public static Languages TIBETAN = new Languages("TIBETAN", "bo");

        /// <summary>Tonga - to</summary>
        public static Languages TONGA = new Languages("TONGA", "to");

        /// <summary>Turkish - tr</summary>
        public static Languages TURKISH = new Languages("TURKISH", "tr");

        /// <summary>Ukrainian - uk</summary>
        public static Languages UKRAINIAN = new Languages("UKRAINIAN", "uk");

        /// <summary>Urdu - ur</summary>
        public static Languages URDU = new Languages("URDU", "ur");

        /// <summary>Uzbek - uz</summary>
        public static Languages UZBEK = new Languages("UZBEK", "uz");

        /// <summary>Uighur - ug</summary>
        public static Languages UIGHUR = new Languages("UIGHUR", "ug");

        /// <summary>Vietnamese - vi</summary>
        public static Languages VIETNAMESE = new Languages("VIETNAMESE", "vi");

        /// <summary>Welsh - cy</summary>
        public static Languages WELSH = new Languages("WELSH", "cy");

        /// <summary>Yiddish - yi</summary>
        public static Languages YIDDISH = new Languages("YIDDISH", "yi");

        /// <summary>Yoruba - yo</summary>
        public static Languages YORUBA = new Languages("YORUBA", "yo");

        /// <summary>Unknown</summary>
        public static Languages UNKNOWN = new Languages("UNKNOWN", "");
        #endregion Countries with a class to set as "enum"

        #region Private variable
        /// <summary>
        /// Set once in the constructor and exposed only through a getter, so an instance's name
        /// cannot change after it is built. For the static values it is the upper-case text, such
        /// as "CHINESE (SIMPLIFIED)", that GetLanguage compares against.
        /// </summary>
        private string _Name;
        /// <summary>
        /// Language code held alongside the name. Codes are not unique across instances: FARSI and
        /// PERSIAN both hold "fa", and FILIPINO and TAGALOG both hold "tl".
        /// </summary>
        private string _Code;
        #endregion

        #region Public Properties
        /// <summary>Full Language name</summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>Code of language</summary>
        public string Code
        {
            // Returns the stored code unchanged. Default returns the text "Default" here rather
            // than a short language code.
            get { return _Code; }
        }
        #endregion

        #region Class implimentation

        /// <summary>Class constructor</summary>
        public Languages(string name, string code)
        {
            // List has no initializer, so it is null until the first constructor call. Static
            // field initializers run in textual order, which makes the Default field the call that
            // creates it. Without this check, the first Add would throw a NullReferenceException.
            if (List == null) List = new List<Languages>();

            // Every instance registers itself, including ones built by other code through this
            // public constructor, so those become visible to GetLanguage too. The list is never
            // pruned, so building the same name and code again leaves two entries, and the earlier
            // one keeps winning lookups.
            List.Add(this);

            // Both values are stored as given without any check, so null or empty names and codes
            // are accepted.
            _Name = name;
            _Code = code;
        }

        /// <summary>Chnge string to class</summary>
        public static Languages GetLanguage(string languagename)
        {
            // Null or empty input returns null at once, so callers must handle null both here and
            // when no entry matches.
            if (String.IsNullOrEmpty(languagename)) return null;

            // Entries are checked in List order, which for the static values is their declaration
            // order, and the first hit wins. So "fa" yields FARSI rather than PERSIAN, and "tl"
            // yields FILIPINO rather than TAGALOG.
            foreach (var l in List)
            {
                // List is a public field, so other code can put null entries into it; those are
                // passed over rather than dereferenced.
                if (l == null) continue;
                // String.Compare with ignoreCase true compares case-insensitively under the
                // current culture, so "german", "GERMAN" and "de" all return GERMAN, and "ZH-cn"
                // returns CHINESE_SIMPLIFIED. Names must be given as stored, including parentheses
                // or underscores, e.g. "chinese (simplified)" or "haitian_creole".
                if ((String.Compare(l.Name, languagename, true) == 0) || (String.Compare(l.Code, languagename, true) == 0)) return l;
            }
            // Reached when no name or code matches; there is no fallback to Default or UNKNOWN
            // here.
            return null;
        }

        /// <summary>Class string value</summary>
        public override string ToString()
        {
            // The name, not the code, is the text form: ENGLISH_GREATBRITAIN prints as "ENGLISH
            // (GREAT BRITAIN)". Concatenating an instance into a string therefore inserts its
            // name.
            return Name;
        }
        #endregion Class implimentation
    }
}
