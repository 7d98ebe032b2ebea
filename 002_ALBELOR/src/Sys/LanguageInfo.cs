/*
 * Describes each supported language by its enum value, two-letter code, native and English names
 * and neutral culture. The static constructor indexes the platform's neutral cultures by
 * two-letter code. It then builds List with one entry per distinct Languages value other than
 * None. Each entry maps its enum value to a code and looks up the culture for that code. The
 * implicit conversions and FromCode search List linearly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace ALBELOR.Sys
{
	public class LanguageInfo
	{
		public Languages Language;
		public string Name;
		public string EnglishName;
		public string Code;
		public CultureInfo Culture;
		
		public static LanguageInfo[] List;
		
		static bool warnMissingLanguage=true;
			
		internal LanguageInfo(){}
		/// <summary>
		/// Throws for a language missing from the switch or from the culture table. Because the
		/// static constructor calls this, any such failure makes the whole type fail to initialize.
		/// </summary>
		public LanguageInfo(Languages language)
		{
			var langCode=LanguageCodeFromLanguage(language);
			var culture=CultureInfoByTwoLetterCode[langCode];
			Language=language;
			Code=culture.TwoLetterISOLanguageName;
            Name=FirstUpper(culture.NativeName,culture);
			EnglishName=culture.EnglishName;
			Culture=culture;
		}
		
		public static string LanguageCodeFromLanguage(Languages language)
		{
			switch(language)
			{
				case Languages.None:return null;
				case Languages.German:return "de";
				case Languages.English:return "en";
				case Languages.French:return "fr";
				case Languages.Spanish:return "es";
				case Languages.Italian:return "it";
				case Languages.Dutch:return "nl";
                case Languages.Czech: return "cs";
                case Languages.Slovak: return "sk";
                case Languages.Portuguese:
                    return "pt";
                case Languages.Russian:
                    return "ru";
                case Languages.Korean:
                    return "ko";
                case Languages.Japanese:
                    return "ja";
                case Languages.Chinese:
                    return "zh";
                default:throw new Exception(string.Format("invalid language {0}",language));
			}
		}
		
		/// <summary>
		/// Returns null when no entry matches, which is the case for None. Only the first miss is
		/// traced.
		/// </summary>
		public static implicit operator LanguageInfo(Languages language)
		{
			var info=(from l in List where l.Language==language select l).FirstOrDefault();
			if(info==null && warnMissingLanguage)
			{
				warnMissingLanguage=false;
				Trace.WriteLine("cannot find languageinfo for "+language.ToString());
			}
			return info;
		}
		
		/// <summary>
		/// A null info converts to None.
		/// </summary>
		public static implicit operator Languages(LanguageInfo info)=>(Languages)(info?.Language??Languages.None);

		static Dictionary<string,CultureInfo> CultureInfoByTwoLetterCode=new Dictionary<string,CultureInfo>();
		static LanguageInfo()
		{
			var cultures=CultureInfo.GetCultures(CultureTypes.NeutralCultures);
			// Keeps the first culture of each code, because several neutral cultures can share a
			// two-letter code and Add would throw on a duplicate key.
			var groupedCultures=cultures.GroupBy(c=>c.TwoLetterISOLanguageName).Select(g=>g.First()).ToArray();
			foreach(var c in groupedCultures)
				CultureInfoByTwoLetterCode.Add(c.TwoLetterISOLanguageName,c);
			var langs=(Languages[])Enum.GetValues(typeof(Languages));
			// Distinct drops enum members that share one numeric value.
			var langs2=langs.Where(l=>l!=Languages.None).Distinct().ToArray();
			List=langs2.Select(l=>new LanguageInfo(l)).ToArray();
		}
		
        /// <summary>
        /// Uppercases only the first character, using the culture's casing rules, so "français"
        /// becomes "Français". An empty text throws.
        /// </summary>
        private static string FirstUpper(string text, CultureInfo culture)
        {
            return text.Substring(0,1).ToUpper(culture)+text.Substring(1);
        }
        
        public override string ToString()=>Name;

		/// <summary>
		/// The comparison is exact and case-sensitive, so "DE" does not match "de". Returns null
		/// when no entry matches and throwIfNotFound is false.
		/// </summary>
		public static LanguageInfo FromCode(string langCode,bool throwIfNotFound=true)
		{
			var ret=List.FirstOrDefault(l=>l.Code==langCode);
			if(ret==null && throwIfNotFound) throw new Exception("cannot find language from code "+langCode);
			return ret;
		}
	}
}
