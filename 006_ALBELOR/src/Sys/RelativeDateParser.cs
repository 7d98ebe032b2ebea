/*
 * Turns short date expressions into a DateTime. Text that starts with a digit is parsed as an
 * ordinary date; anything else is read as one start letter followed by signed offsets, so "M-1M"
 * means the first day of last month. On the string path, REGEX_DATUM splits the start from the
 * offsets, GetStartDate anchors on today or on the start of the current week, month, quarter or
 * year, and AddDateGroups applies each offset in turn. The public First/Last/Get helpers compute
 * period boundaries and week numbers; the week ones follow CultureInfo.CurrentCulture. Input that
 * fails to parse or match gives DateTime.MinValue.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace ALBELOR.Sys
{
	public class RelativeDateParser
	{
		/// <summary>
		/// Only the first character decides the path: "12.05.2024" goes to ParseNumberDate, while
		/// "+3", "M" or "W-1W" go to ParseStringDate. Null or empty input returns DateTime.MinValue
		/// before index 0 is read.
		/// </summary>
		public static DateTime Parse( string dateargument )
		{
			if ( dateargument == null || dateargument == String.Empty )
				return DateTime.MinValue;

			bool isNumber = Char.IsNumber( dateargument , 0 );

			if (isNumber == true)
				return ParseNumberDate( dateargument );
			else
				return ParseStringDate( dateargument );
		}

		//
		//Numerische Datumsangabe wird bearbeitet
		//
		private static DateTime ParseNumberDate( string dateargument )
		{
			DateTime dateresult = DateTime.MinValue;

			// TryParse uses the current culture and sets the out value to DateTime.MinValue on
			// failure, so a bad date returns MinValue.
			DateTime.TryParse( dateargument , out dateresult );

			return dateresult;
		}

		//
		//String Datumsangabe wird bearbeitet
		//
		private static DateTime ParseStringDate( string dateargument )
		{
			if ( dateargument == null || dateargument == String.Empty )
				return DateTime.MinValue;

			DateTime dateresult = DateTime.MinValue;

			//Alles in Großbuchstaben umwandeln
			dateargument = dateargument.ToUpper();

			//Falls das "T für Tag" weggelassen wurde, wird es hinzugefügt
			if ( dateargument.StartsWith("+" ) == true || dateargument.StartsWith("-") == true )
				dateargument = "T" + dateargument + ( Char.IsDigit( dateargument , dateargument.Length - 1 ) ? "T" : "" );

			// By now a leading sign has been given a start letter: "+3" became "T+3T" (start T,
			// then 3 days), while "-2W" only gained the leading T because it already ends in a
			// unit letter.
			Match dateMatch = REGEX_DATUM.Match(dateargument);

			if (dateMatch.Success == true)
			{
				//Startwert
				Group startGroup = dateMatch.Groups["Start"];
				// The start letter picks the anchor date; an unknown letter gives MinValue, which
				// the offsets then shift.
				dateresult = GetStartDate( startGroup.Value );

				//Werte nach Startwert
				Group groupsGroup = dateMatch.Groups["Gruppen"];
				// Example with today 15 May: "M+1M-1T" starts at 1 May, +1M gives 1 June, and -1T
				// gives 31 May, the last day of the current month.
				dateresult = AddDateGroups( dateresult , groupsGroup.Value );
			}

			return dateresult;
		}

		private static DateTime GetStartDate( string startparameter )
		{
			if ( startparameter == null || startparameter == String.Empty )
				return DateTime.MinValue;

			// DateTime.Today has no time of day, so every start value is at midnight.
			DateTime now = DateTime.Today;

			switch ( startparameter )
			{
				case "T":
				case "H":
				case "D":
					return now;

				case "W":
					// The week start follows CurrentCulture's FirstDayOfWeek, for example Sunday
					// under en-US and Monday under de-DE.
					return FirstDateInWeek(now);

				case "M":
					return FirstDateInMonth(now);

				case "Q":
					return FirstDateInQuarter(now);

				case "Y":
				case "J":
					return FirstDateInYear(now);

				default:
					return DateTime.MinValue;
			}
		}

		public static DateTime FirstDateInYear( DateTime date )
		{
			return new DateTime(date.Year , 1 , 1);
		}

		public static DateTime LastDateInYear( DateTime date )
		{
			return new DateTime(date.Year , 12 , 31);
		}

		public static Int32 GetYear( DateTime date )
		{
			return date.Year;
		}

		public static DateTime FirstDateInQuarter( DateTime date )
		{
			DateTime downDate = date;

			// Months 1-3 map to 1 January, 4-6 to 1 April, 7-9 to 1 July, and the rest to 1
			// October.
			if (date.Month < 4)
					return new DateTime(date.Year , 1 , 1);

			else if (date.Month < 7)
				return new DateTime(date.Year , 4 , 1);

			else if (date.Month < 10)
				return new DateTime(date.Year , 7 , 1);

			else
				return new DateTime(date.Year , 10 , 1);
		}

		public static DateTime LastDateInQuarter( DateTime date )
		{
			if (date.Month < 4)
				return new DateTime(date.Year , 3 , 31);

			else if (date.Month < 7)
				return new DateTime(date.Year , 6 , 30);

			else if (date.Month < 10)
				return new DateTime(date.Year , 9 , 30);

			else
				return new DateTime(date.Year , 12 , 31);
		}

		/// <summary>
		/// Example: May (5) gives (4 / 3) + 1 = 2 with integer division; months 10-12 give 4.
		/// </summary>
		public static Int32 GetQuarter( DateTime date )
		{
			return ((date.Month - 1) / 3) + 1;
		}

		public static DateTime FirstDateInMonth( DateTime date )
		{
			return new DateTime(date.Year , date.Month , 1);
		}

		public static DateTime LastDateInMonth( DateTime date )
		{
			// DaysInMonth accounts for leap years, so February can end on the 28th or the 29th.
			int days = DateTime.DaysInMonth(date.Year , date.Month);
			return new DateTime(date.Year , date.Month , days);
		}

		public static Int32 GetMonth( DateTime date )
		{
			return date.Month;
		}

		public static Int32 WeeksInYear( Int32 year )
		{
			GregorianCalendar gcal = new GregorianCalendar( GregorianCalendarTypes.Localized );
			// 28 December lies in the year's last week under FirstFourDayWeek with a Monday start,
			// so its week number is the week count, 52 or 53; the current culture's rule is not
			// used here.
			return gcal.GetWeekOfYear( new DateTime(year , 12 , 28) , CalendarWeekRule.FirstFourDayWeek , DayOfWeek.Monday );
		}

		public static DateTime FirstDateInWeek( Int32 year , Int32 weekno )
		{
			// Because 1 January can belong to the previous year's last week (GetWeek gives 52 or
			// 53), the loop steps forward a week at a time to a week-1 date. It then moves back to
			// that week's first day and adds weekno-1 weeks, so week 1 can start in the previous
			// December. weekno has no range check, and 0 gives the week before week 1.
			DateTime date = new DateTime(year , 1 , 1);

			Int32 w = GetWeek(date);

			while (w > 1)
			{
				date = date.AddDays( 7 );
				w = GetWeek(date);
			}

			date = FirstDateInWeek( date );

			date = date.AddDays( (weekno-1) * 7 );

			return date;
		}

		public static DateTime LastDateInWeek( Int32 year , Int32 weekno )
		{
			DateTime date = FirstDateInWeek( year , weekno );
			date = date.AddDays( 6 );
			return date;
		}

		public static DateTime FirstDateInWeek( DateTime date )
		{
			DateTime downdate = date;

			CultureInfo culture = CultureInfo.CurrentCulture;
			DateTimeFormatInfo dtFormat = culture.DateTimeFormat;

			// Steps back at most six days to the culture's first weekday; the input's time of day
			// is kept.
			while (downdate.DayOfWeek != dtFormat.FirstDayOfWeek )
			{
				downdate = downdate.AddDays( -1 );
			}

			return downdate;
		}

		public static DateTime LastDateInWeek( DateTime date )
		{
			DateTime date2 = FirstDateInWeek( date );
			date2 = date2.AddDays( 6 );
			return date2;
		}

		public static Int32 GetWeek( DateTime date )
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			System.Globalization.Calendar cal = culture.Calendar;
			DateTimeFormatInfo dtFormat = culture.DateTimeFormat;

			// Uses the culture's own week rule, for example FirstFourDayWeek with Monday under
			// de-DE, or FirstDay with Sunday under en-US.
			Int32 weekno = cal.GetWeekOfYear( date , dtFormat.CalendarWeekRule , dtFormat.FirstDayOfWeek );

			// GetWeekOfYear can report 53 for late-December days that already belong to next
			// year's week 1. If the date seven days later is in week 2, this day is relabelled
			// week 1; a real week 53 is kept.
			if ( weekno > 52 )
			{
				//Wochenzahl wird auf 1 geändert
				date = date.AddDays(7);
				Int32 weekno2 = cal.GetWeekOfYear( date , culture.DateTimeFormat.CalendarWeekRule , culture.DateTimeFormat.FirstDayOfWeek );

				if ( weekno2 == 2 )
					weekno = 1;
			}

			return weekno;
		}

		public static Int32 GetWeekYear( DateTime date )
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			System.Globalization.Calendar cal = culture.Calendar;
			DateTimeFormatInfo dtFormat = culture.DateTimeFormat;

			Int32 weekno = cal.GetWeekOfYear( date , dtFormat.CalendarWeekRule , dtFormat.FirstDayOfWeek );

			if ( weekno > 52 )
			{
				//Wochenzahl wird auf 1 geändert
				date = date.AddDays(7);
				Int32 weekno2 = cal.GetWeekOfYear( date , culture.DateTimeFormat.CalendarWeekRule , culture.DateTimeFormat.FirstDayOfWeek );

				if ( weekno2 == 2 )
					weekno = 1;
			}

			// date has already been moved seven days forward whenever the check above fired, so
			// its year can be the later one.
			Int32 weekyear = date.Year;

			// A week-1 date still in December belongs to the next week-year; a week-52 or week-53
			// date in January belongs to the previous one.
			if ( weekno == 1 && date.Month == 12 )
				weekyear++;
			if ( weekno >=52 && date.Month == 1 )
				weekyear--;

			return weekyear;
		}

		private static DateTime AddDateGroups( DateTime start , string groupsparameter )
		{
			if ( groupsparameter == null || groupsparameter == String.Empty )
				return start;

			// Matches are applied left to right, so each offset works on the result of the one
			// before it.
			MatchCollection gruppenMatches = REGEX_GRUPPE.Matches(groupsparameter);

			foreach (Match gruppenMatch in gruppenMatches)
			{
				//Gruppe
				Group gruppeGroup = gruppenMatch.Groups["Gruppe"];

				if ( gruppeGroup.Value == null || gruppeGroup.Value == String.Empty )
					continue;

				//Vorzeichen (+/-)
				Group vorzeichenGroup = gruppenMatch.Groups["Vorzeichen"];
				Int32 vorzeichen = GetVorzeichen( vorzeichenGroup.Value );

				//Zahl
				Group zahlGroup = gruppenMatch.Groups["Zahl"];
				// A missing count means 1, so "W+W" is one week after the week start; the sign is
				// multiplied in below.
				Int32 zahl = GetZahl( zahlGroup.Value );

				zahl = vorzeichen * zahl;

				//Wert
				Group wertGroup = gruppenMatch.Groups["Wert"];
				start = AddDateWert( start , zahl , wertGroup.Value );
			}

			return start;
		}

		private static Int32 GetVorzeichen( string vorzeichenparameter )
		{
			switch (vorzeichenparameter)
			{
				case "-":
					return -1;

				case "+":
				default:
					return 1;
			}
		}

		private static Int32 GetZahl( string zahlparameter )
		{
			if ( zahlparameter == null || zahlparameter == String.Empty )
				return 1;

			Int32 zahl = 1;
			// TryParse sets zahl to 0 when the digits overflow Int32, so an oversized count adds
			// nothing.
			Int32.TryParse( zahlparameter , out zahl );

			return zahl;
		}

		private static DateTime AddDateWert( DateTime date , Int32 zahl , string wertparameter )
		{
			if ( wertparameter == null || wertparameter == String.Empty )
				return date;

			switch (wertparameter)
			{
				case "T":
				case "D":
					return date.AddDays( zahl );

				case "W":
					return date.AddDays( zahl * 7 );

				case "M":
					// AddMonths clamps to the last day of the target month, so 31 January +1M
					// lands at the end of February; Q adds three months.
					return date.AddMonths( zahl );

				case "Q":
					return date.AddMonths( zahl * 3 );

				case "J":
				case "Y":
					return date.AddYears( zahl );
				default:
					return date;
			}
		}

		/// <summary>
		/// Static fields initialise in textual order, so each pattern must stay below the patterns
		/// it concatenates, and the Regex fields must stay below PATTERN_DATUM. H is allowed only
		/// as a start letter, not as an offset unit.
		/// </summary>
		private static string PATTERN_STARTCHAR =	@"[J|Y|Q|M|W|D|T|H]{1}";
		private static string PATTERN_CHAR =		@"[J|Y|Q|M|W|D|T]{1}";
		/// <summary>
		/// One offset is an optional sign, optional digits and one unit letter, for example "-12M".
		/// </summary>
		private static string PATTERN_GRUPPE =		@"(?<Gruppe>(?<Vorzeichen>[+|-]{0,1}){0,1}(?<Zahl>\d*){1}(?<Wert>" + PATTERN_CHAR + @"){1})";
		private static string PATTERN_GRUPPEN =	@"(?<Gruppen>" + PATTERN_GRUPPE + @"*){0,1}";
		/// <summary>
		/// A start letter followed by zero or more offsets.
		/// </summary>
		private static string PATTERN_DATUM =	@"(?<Datum>(?<Start>"+PATTERN_STARTCHAR+@"){1}" + PATTERN_GRUPPEN + @")";

		private static Regex REGEX_DATUM  = new Regex( PATTERN_DATUM );

		/// <summary>
		/// AddDateGroups re-scans the captured Gruppen text with this pattern because
		/// Groups["Gruppe"] keeps only the last capture of a repeated group.
		/// </summary>
		private static Regex REGEX_GRUPPE = new Regex( PATTERN_GRUPPE );
	}
}
