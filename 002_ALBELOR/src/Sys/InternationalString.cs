using System.Linq;
using Newtonsoft.Json;

namespace ALBELOR.Sys
{
	/// <summary>
	/// A localizable text
	/// </summary>
	public class InternationalString
	{
		#region Fields
		private string EN, DE, NL, ES, FR, IT, PT, RU, CZ, SK, KO, JA, ZH;
		#endregion

		#region Construction/Methods
		/// <summary>
		/// Constructor
		/// </summary>
		public InternationalString(
			string en = null, string de = null, string nl = null, string es = null, string fr = null,
			string it = null, string pt = null, string ru = null, string cz = null, string sk = null,
			string ko = null, string ja = null, string zh = null)
		{
			// A missing translation falls back to the English text, so those languages return EN
			// unless given their own.
			EN = en;
			DE = de ?? en; NL = nl ?? en;
			ES = es ?? en; FR = fr ?? en; IT = it ?? en; PT = pt ?? en;
			RU = ru ?? en;
			CZ = cz ?? en; SK = sk ?? en;
			KO = ko ?? en; JA = ja ?? en; ZH = zh ?? en;
		}

		/// <summary>
		/// Gets the text in the given language
		/// </summary>
		public string GetText(Languages lang)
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
				// Any language without its own field, including None, returns English.
				default: return EN;
			}
		}

		/// <summary>
		/// Gets the text in the current language
		/// </summary>
		public override string ToString()
		{
			// Unlike LocalizableString, no default-language fallback is tried here; the fallback
			// to English was fixed at construction.
			return GetText(Local.CurrentLanguage);
		}
		/// <summary>
		/// Converts an localizable string to a regular string
		/// </summary>
		public static implicit operator string(InternationalString s)
		{
			// A null instance converts to null instead of throwing.
			return s?.GetText(Local.CurrentLanguage);
		}

		/// <summary>
		/// Translation: Creates a localizable string from one or several texts.
		/// </summary>
		public static InternationalString T(
			string en = null, string de = null, string nl = null, string es = null, string fr = null,
			string it = null, string pt = null, string ru = null, string cz = null, string sk = null,
            string ko = null, string ja = null, string zh = null)
		{
			return new InternationalString(en, de, nl, es, fr, it, pt, ru, cz, sk, ko, ja, zh);
		}

		#endregion
	}
}
