/*
 * Builds lists of short-date format strings to try when parsing, derived from the day/month/year
 * order and the separator of a culture or of a sample pattern. The order is read from the pattern,
 * and every format variant is generated for that order. Variants with a separator come first,
 * starting with the preferred separator, then a space, then the remaining known separators.
 * Variants with no separator come last. The two Cache fields memoize the arrays per culture and
 * per pattern string: their lookup functions run the generator on a miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace ALBELOR.Sys
{
	public class DateTimeParsePatterns
	{
		public enum DateComponentOrder
		{
			DMY, MDY, YMD
		};
		static string[] dayFormats=new[]{"dd","d"};
		static string[] monthFormats=new[]{"MM","M"};
		static string[] yearFormats=new[]{"yyyy","yy"};
		
		static string[] dayFormatsShort=new[]{"dd"};
		static string[] monthFormatsShort=new[]{"MM"};
		
		/// <summary>
		/// Reading a missing culture through TryGetValue or the indexer runs the generator once and
		/// stores the resulting array for later calls.
		/// </summary>
		public static Cache<System.Globalization.CultureInfo,string[]> ShortDates=new Cache<System.Globalization.CultureInfo, string[]>(ci=>GenerateShortDatePatterns(ci).ToArray());
		
		public static Cache<string,string[]> PatternsForShortDateFormat=new Cache<string,string[]>(format=>GenerateShortDatePatterns(format).ToArray());
		
		public static DateComponentOrder GetOrderForCulture(System.Globalization.CultureInfo culture)
		{
			var dtf=culture.DateTimeFormat;
			var shortDatePattern=dtf.ShortDatePattern;
			var separator=dtf.DateSeparator;
			return GetOrderForPattern(shortDatePattern,separator);
		}
		
		/// <summary>
		/// Keeps each D, M or Y letter, uppercased, only when it differs from the last kept letter:
		/// "dd.MM.yyyy HH:mm" gives "DMY". A pattern with no such letters, or one giving any other
		/// sequence, throws.
		/// </summary>
		public static DateComponentOrder GetOrderForPattern(string pattern)
		{
			var builder=new StringBuilder();
			var last='\0';
			foreach(var c in pattern)
			{
				var u=char.ToUpperInvariant(c);
				switch(u)
				{
					case 'D':
					case 'M':
					case 'Y':
						if(u!=last)
						{
							builder.Append(u);
							last=u;
						}
						break;
					default:
						break;
				}
			}
			var cs=builder.ToString();
			if(!Enum.TryParse<DateComponentOrder>(cs,out var o)) throw new Exception("cannot parse "+pattern+" => "+cs);
			return o;
		}
		
		/// <summary>
		/// Splits on the separator and on spaces, then joins the uppercased first letter of the
		/// first three non-empty parts: "M/d/yyyy" with "/" gives "MDY".
		/// </summary>
		public static DateComponentOrder GetOrderForPattern(string pattern,string separator)
		{
			var cs=string.Join(string.Empty,pattern.Split(new []{separator," "},StringSplitOptions.RemoveEmptyEntries).Take(3).Select(p=>char.ToUpper(p[0])));
			if(!Enum.TryParse<DateComponentOrder>(cs,out var o)) throw new Exception("cannot parse "+pattern+" => "+cs);
			return o;
		}
		
		/// <summary>
		/// Each table lists the formats for each position in the order its enum name gives, with
		/// the longest form first.
		/// </summary>
		static string[][] DMYComponents=new[]{dayFormats,monthFormats,yearFormats};
		static string[][] MDYComponents=new[]{monthFormats,dayFormats,yearFormats};
		static string[][] YMDComponents=new[]{yearFormats,monthFormats,dayFormats};
    
		/// <summary>
		/// Variants with no separator use only two-digit day and month, while still trying both
		/// year widths.
		/// </summary>
		static string[][] DMYComponentsShort=new[]{dayFormatsShort,monthFormatsShort,yearFormats};
		static string[][] MDYComponentsShort=new[]{monthFormatsShort,dayFormatsShort,yearFormats};
		static string[][] YMDComponentsShort=new[]{yearFormats,monthFormatsShort,dayFormatsShort};
		
		public static readonly char[] Separators={'/','-','.'};

		private static IEnumerable<string> GenerateShortDatePatterns(System.Globalization.CultureInfo culture)=>GenerateShortDatePatterns(
			GetOrderForCulture(culture),culture.DateTimeFormat.DateSeparator);
		
		private static IEnumerable<string> GenerateShortDatePatterns(string pattern)
		{
			var sep=GetSeparatorFromPattern(pattern);
			return GenerateShortDatePatterns(GetOrderForPattern(pattern,sep),sep);
		}
		
		/// <summary>
		/// Returns the first of '/', '-' or '.' found, so "yyyy-MM-dd" gives "-". A pattern with
		/// none of them throws.
		/// </summary>
		private static string GetSeparatorFromPattern(string pattern)
		{
			var i=pattern.IndexOfAny(Separators);
			if(i<0) throw new Exception("invalid short date pattern "+pattern+" without any of "+string.Join(string.Empty,Separators));
			var sep=pattern[i].ToString();
			return sep;
		}
		
		private static IEnumerable<string> GenerateShortDatePatterns(DateComponentOrder order,string separator)
		{
			string[][] components;
			string[][] componentsShort;
			switch(order)
			{
				case DateComponentOrder.DMY:
					components=DMYComponents;
					componentsShort=DMYComponentsShort;
					break;
				case DateComponentOrder.MDY:
					components=MDYComponents;
					componentsShort=MDYComponentsShort;
					break;
				case DateComponentOrder.YMD:
					components=YMDComponents;
					componentsShort=YMDComponentsShort;
					break;
				default:
					throw new Exception("unknown order "+order.ToString());
			}
			// With "." this yields ".", " ", "/", "-". For DMY that is 4 separators × 2×2×2 = 32
			// patterns, plus 2 without a separator (ddMMyyyy, ddMMyy).
			var seps=new[]{separator," "}.Concat(Separators.Select(s=>s.ToString()).Where(s=>s!=separator));
			foreach(var sep in seps)
				foreach(var c1 in components[0])
					foreach(var c2 in components[1])
						foreach(var c3 in components[2])
							yield return c1+sep+c2+sep+c3;
			foreach(var c1 in componentsShort[0])
				foreach(var c2 in componentsShort[1])
					foreach(var c3 in componentsShort[2])
						yield return c1+c2+c3;
		}
	}

}
