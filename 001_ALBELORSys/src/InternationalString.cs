/*
 * Holds one optional text per supported language and picks the right one when read, falling back
 * to the default language. Reading goes through GetText, which ToString and the implicit string
 * conversion both use with the current language. The append and prepend helpers never change an
 * instance. They build a new one by running the same function over all thirteen texts, so
 * languages with no text stay empty and keep falling back.
 */
using System;

namespace ALBELOR.Sys
{
    public class InternationalString
    {
        private readonly string EN, DE, NL, ES, FR, IT, PT, RU, CZ, SK, KO, JA, ZH;

        public InternationalString(string en = null, string de = null, string nl = null, string es = null, string fr = null, string it = null, string pt = null, string ru = null,
            string cz = null, string sk = null, string ko = null, string ja = null, string zh = null)
        {
            EN = en;
            DE = de;
            NL = nl;
            ES = es;
            FR = fr;
            IT = it;
            PT = pt;
            RU = ru;
            CZ = cz;
            SK = sk;
            KO = ko;
            JA = ja;
            ZH = zh;
        }
        public string GetText(Languages lang)
        {
            // If both the requested and the default-language texts are null, the result is null.
            return GetTextInternal(lang) ?? GetTextInternal(Local.DefaultLanguage);
        }

        private string GetTextInternal(Languages lang)
        {
            switch (lang)
            {
                case Languages.English: return EN;
                case Languages.German: return DE;
                case Languages.Dutch: return NL;
                case Languages.Spanish: return ES;
                case Languages.French: return FR;
                case Languages.Italian: return IT;
                case Languages.Portuguese: return PT;
                case Languages.Russian: return RU;
                case Languages.Czech: return CZ;
                case Languages.Slovak: return SK;
                case Languages.Korean: return KO;
                case Languages.Japanese: return JA;
                case Languages.Chinese: return ZH;
                // Any language without its own field, such as None, reads the English text.
                default: return EN;
            }
        }

        public override string ToString()
        {
            return GetText(Local.CurrentLanguage);
        }

        public static implicit operator string(InternationalString s)
        {
            // A null instance converts to a null string instead of throwing.
            return s?.GetText(Local.CurrentLanguage);
        }
        public LocalizableString ToLocalizableString()
        {
            // The arguments go in the same order as this class's constructor parameters.
            return LocalizableString.T(EN, DE, NL, ES, FR, IT, PT, RU, CZ, SK, KO, JA, ZH);
        }

        public InternationalString AppendText(InternationalString s)
        {
            // The appended part is resolved per language with its own fallback. For example,
            // "Save" + {EN "As", DE null} gives English "SaveAs" and German "Save" plus the
            // default-language text. Languages with no text of their own stay null.
            return ApplyToEveryLanguage((local, lang) => local == null ? null : local + s.GetText(lang));
        }

        public InternationalString AppendText(string s)
        {
            // A null suffix returns this same instance; otherwise a new instance is built.
            return s == null ? this : ApplyToEveryLanguage((local, _) => local == null ? null : local + s);
        }

        public InternationalString PrependText(InternationalString s)
        {
            return ApplyToEveryLanguage((local, lang) => local == null ? null : s.GetText(lang) + local);
        }

        public InternationalString PrependText(string s)
        {
            return s == null ? this : ApplyToEveryLanguage((local, _) => local == null ? null : s + local);
        }

        /// <summary>
        /// The function gets each stored text, possibly null, together with its language. It must
        /// handle null itself, since the result becomes the new instance's text for that language.
        /// </summary>
        private InternationalString ApplyToEveryLanguage(Func<string,Languages,string> manipulateLanguageString)
        {
            return InternationalString.T(
                manipulateLanguageString(EN, Languages.English), 
                manipulateLanguageString(DE, Languages.German), 
                manipulateLanguageString(NL, Languages.Dutch), 
                manipulateLanguageString(ES, Languages.Spanish), 
                manipulateLanguageString(FR, Languages.French), 
                manipulateLanguageString(IT, Languages.Italian),
                manipulateLanguageString(PT, Languages.Portuguese), 
                manipulateLanguageString(RU, Languages.Russian), 
                manipulateLanguageString(CZ, Languages.Czech), 
                manipulateLanguageString(SK, Languages.Slovak),
                manipulateLanguageString(KO, Languages.Korean), 
                manipulateLanguageString(JA, Languages.Japanese), 
                manipulateLanguageString(ZH, Languages.Chinese));
        }

        public static InternationalString T(string en = null, string de = null, string nl = null, string es = null, string fr = null, string it = null, string pt = null, string ru = null,
            string cz = null, string sk = null, string ko = null, string ja = null, string zh = null)
        {
            return new InternationalString(en, de, nl, es, fr, it, pt, ru, cz, sk, ko, ja, zh);
        }
    }
}
