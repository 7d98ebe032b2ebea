/*
 * Asserts how RelativeDateParser numbers weeks, months, quarters and years, finds the first and
 * last date of each, and parses strings such as "T+2W-1D" into dates relative to today. The period
 * helpers walk every day of a known range and also probe the day before and the day after it, so
 * both membership and boundaries are checked. In two chains each test first calls the one before
 * it: TestWeek3, TestMonth, TestQuarter, TestYear, ParseEasy, and ParseNotExisting,
 * ParseWith1Group, ParseWith2Groups, ParseWithXGroups. TestWeek and TestWeek2 stand alone. A bool
 * field per test, set only after its last assertion, lets a repeated call on the same instance
 * return at once.
 */
using System;
using System.Collections;
using NUnit.Framework;

namespace ALBELOR.Sys.Test {

  /// <summary>
  /// Test : RelativeDateParser.
  /// </summary>
  // The expected weeks are German calendar weeks (Monday first, first four-day week), and
  // RelativeDateParser's week methods follow the current culture's week rules.
  [TestFixture, SetCulture("de-DE")] public class RelativeDateParserTest {
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void TestWeek() {
      // Skips the work when an earlier call on the same fixture instance got through every
      // assertion. The flag is written only after the loop, so a run that stopped on a failed
      // assertion leaves it false, and the next call repeats the whole check instead of passing
      // silently.
      if (_TestWeek)
        return;
      // 1 January 2007 is a Monday, so under Monday-first weeks it opens calendar week 1, and
      // every later week of that year starts exactly 7·i days after it. That is what lets the loop
      // derive the range of week i + 1 from i without any calendar lookup.
      DateTime start = new DateTime(2007, 1, 1);
      // Covers weeks 1 to 50 only. For i = 49 the start is 1 January plus 343 days, which is
      // Monday 10 December 2007, and the end is Sunday 16 December, week 50. Stopping there keeps
      // the walk away from the year's last days: 31 December 2007 already belongs to week 1 of
      // 2008, a case TestWeek3 checks on its own.
      for (int i = 0; i < 50; i++) {
        DateTime s = start.AddDays(7 * i);
        // The end date is the Sunday six days after the Monday start, the last day of a
        // Monday-first week.
        DateTime e = s.AddDays(6);
        // Passes the expected week number and its Monday-to-Sunday range to the helper, which
        // checks GetWeek, FirstDateInWeek and LastDateInWeek against them.
        TestWeek(i + 1, s, e);
      }
      _TestWeek = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    private void TestWeek(int week, DateTime start, DateTime ende) {
      // Builds a label such as "[W1: 01.01.2007 - 07.01.2007]" for the failure messages.
      // ToShortDateString follows the current culture, so under the fixture's de-DE setting the
      // dates read day.month.year. The label only affects messages, never what is compared.
      string s = "[W" + week.ToString() + ": " + start.ToShortDateString() + " - " + ende.ToShortDateString() + "]";
      string f = "GetWeek " + s;
      // Both ends of the range are checked first. A wrong week-start rule, for example one that
      // starts weeks on Sunday, shows up at the Monday or the Sunday of the range before it shows
      // up anywhere inside it.
      Assert.AreEqual(week, RelativeDateParser.GetWeek(start), f);
      Assert.AreEqual(week, RelativeDateParser.GetWeek(ende), f);
      string f1 = "FirstDateInWeek " + s;
      // FirstDateInWeek must map the Monday to itself and the Sunday back six days to the same
      // Monday; the LastDateInWeek lines below are the mirror check, mapping both ends forward to
      // the Sunday.
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(start), f1);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(ende), f1);
      string f2 = "LastDateInWeek " + s;
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(start), f2);
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(ende), f2);
      // Visits every day after the start up to and including the end. The increment comes before
      // the asserts, so the first pass checks the Tuesday, the last pass checks tmp equal to ende,
      // and the Monday itself was covered above.
      DateTime tmp = start;
      while (tmp < ende) {
        tmp = tmp.AddDays(1);
        Assert.AreEqual(week, RelativeDateParser.GetWeek(tmp), f);
        Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(tmp), f1);
        Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(tmp), f2);
      }
      // The days just outside the week must give different results. For week 1 the day before is
      // Sunday 31 December 2006, which is in week 52, and the day after the end is Monday 8
      // January 2007, in week 2; their first and last dates also differ from this week's.
      DateTime tmp1 = start.AddDays(-1);
      DateTime tmp2 = ende.AddDays(1);
      // AreNotEqual only demands some other value, not a specific one, so these lines catch a
      // range that is too wide but say nothing about which week a neighbouring day receives.
      Assert.AreNotEqual(week, RelativeDateParser.GetWeek(tmp1), f);
      Assert.AreNotEqual(week, RelativeDateParser.GetWeek(tmp2), f);
      Assert.AreNotEqual(start, RelativeDateParser.FirstDateInWeek(tmp1), f1);
      Assert.AreNotEqual(start, RelativeDateParser.FirstDateInWeek(tmp2), f1);
      Assert.AreNotEqual(ende, RelativeDateParser.LastDateInWeek(tmp1), f2);
      Assert.AreNotEqual(ende, RelativeDateParser.LastDateInWeek(tmp2), f2);
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void TestWeek2() {
      if (_TestWeek2)
        return;
      DateTime tmp;
      DateTime check;
      // Week 21 across eight years exercises the overload that takes a year and a week number.
      // Traced for 2000: week 1 of 2000 starts on Monday 3 January, twenty more weeks add 140
      // days, which gives day 143 of the leap year 2000, that is 22 May.
      check = new DateTime(2000, 5, 22);
      tmp = RelativeDateParser.FirstDateInWeek(2000, 21);
      Assert.AreEqual(check, tmp, "FirstDateInWeek ( 2000 , 21 ) => 22.05.2000");
      check = new DateTime(2001, 5, 21);
      tmp = RelativeDateParser.FirstDateInWeek(2001, 21);
      Assert.AreEqual(check, tmp, "FirstDateInWeek ( 2001 , 21 ) => 21.05.2001");
      check = new DateTime(2002, 5, 20);
      tmp = RelativeDateParser.FirstDateInWeek(2002, 21);
      Assert.AreEqual(check, tmp, "FirstDateInWeek ( 2002 , 21 ) => 20.05.2002");
      check = new DateTime(2003, 5, 19);
      tmp = RelativeDateParser.FirstDateInWeek(2003, 21);
      Assert.AreEqual(check, tmp, "FirstDateInWeek ( 2003 , 21 ) => 19.05.2003");
      // 2004 shows week 1 starting in the previous year: its Monday is 29 December 2003, and 140
      // days later is 17 May 2004, the earliest week-21 Monday in this list.
      check = new DateTime(2004, 5, 17);
      tmp = RelativeDateParser.FirstDateInWeek(2004, 21);
      Assert.AreEqual(check, tmp, "FirstDateInWeek ( 2004 , 21 ) => 17.05.2004");
      // 2005 starts week 1 on Monday 3 January, so 140 days later week 21 begins on 23 May, the
      // latest date in this list; between them 2004 and 2005 show the week-21 Monday moving by six
      // days from one year to the next.
      check = new DateTime(2005, 5, 23);
      tmp = RelativeDateParser.FirstDateInWeek(2005, 21);
      Assert.AreEqual(check, tmp, "FirstDateInWeek ( 2005 , 21 ) => 23.05.2005");
      check = new DateTime(2006, 5, 22);
      tmp = RelativeDateParser.FirstDateInWeek(2006, 21);
      Assert.AreEqual(check, tmp, "FirstDateInWeek ( 2006 , 21 ) => 22.05.2006");
      check = new DateTime(2007, 5, 21);
      tmp = RelativeDateParser.FirstDateInWeek(2007, 21);
      Assert.AreEqual(check, tmp, "FirstDateInWeek ( 2007 , 21 ) => 21.05.2007");
      int year;
      year = 2007;
      // Repeats the 2007 week walk of TestWeek with the same Monday-based arithmetic, but the
      // helper compares the first and last dates against the overloads taking a year and a week
      // number rather than a date.
      DateTime start = new DateTime(year, 1, 1);
      for (int i = 0; i < 50; i++) {
        DateTime s = start.AddDays(7 * i);
        DateTime e = s.AddDays(6);
        TestWeek2(year, i + 1, s, e);
      }
      _TestWeek2 = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    private void TestWeek2(int year, int week, DateTime start, DateTime ende) {
      // Same label layout as the date-based helper with the year added, for example "[Y2007 W1:
      // 01.01.2007 - 07.01.2007]".
      string s = "[Y" + year.ToString() + " W" + week.ToString() + ": " + start.ToShortDateString() + " - " + ende.ToShortDateString() + "]";
      string f = "GetWeek " + s;
      Assert.AreEqual(week, RelativeDateParser.GetWeek(start), f);
      Assert.AreEqual(week, RelativeDateParser.GetWeek(ende), f);
      string f1 = "FirstDateInWeek " + s;
      // FirstDateInWeek(year, week) and LastDateInWeek(year, week) must return the Monday and
      // Sunday that the calling loop derived from 1 January 2007 plus 7·(week − 1) days.
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(year, week), f1);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(year, week), f1);
      string f2 = "LastDateInWeek " + s;
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(year, week), f2);
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(year, week), f2);
      DateTime tmp = start;
      // The walk uses the date overloads, so for every day of the week their results must agree
      // with the Monday and Sunday expected from the year-and-week overloads; any disagreement
      // between the two ways of locating a week fails here.
      while (tmp < ende) {
        tmp = tmp.AddDays(1);
        Assert.AreEqual(week, RelativeDateParser.GetWeek(tmp), f);
        Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(tmp), f1);
        Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(tmp), f2);
      }
      // Boundary probes as in the date-based helper. For week 50 the day after the end is Monday
      // 17 December 2007, which is week 51, so its number, Monday and Sunday all differ.
      DateTime tmp1 = start.AddDays(-1);
      DateTime tmp2 = ende.AddDays(1);
      Assert.AreNotEqual(week, RelativeDateParser.GetWeek(tmp1), f);
      Assert.AreNotEqual(week, RelativeDateParser.GetWeek(tmp2), f);
      Assert.AreNotEqual(start, RelativeDateParser.FirstDateInWeek(tmp1), f1);
      Assert.AreNotEqual(start, RelativeDateParser.FirstDateInWeek(tmp2), f1);
      Assert.AreNotEqual(ende, RelativeDateParser.LastDateInWeek(tmp1), f2);
      Assert.AreNotEqual(ende, RelativeDateParser.LastDateInWeek(tmp2), f2);
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void TestWeek3() {
      if (_TestWeek3)
        return;
      DateTime start;
      DateTime ende;
      DateTime check;
      // This group pins GetWeek at each year change from 2004/05 to 2014/15, using 28 to 31
      // December and 1 to 8 January. 2004 began on a Thursday, so it has 53 weeks, and its week 53
      // runs from Monday 27 December 2004 to Sunday 2 January 2005.
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2004, 12, 28)), "GetWeek ( 2004, 12, 28 ) => KW 53 / 2004");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2004, 12, 29)), "GetWeek ( 2004, 12, 29 ) => KW 53 / 2004");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2004, 12, 30)), "GetWeek ( 2004, 12, 30 ) => KW 53 / 2004");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2004, 12, 31)), "GetWeek ( 2004, 12, 31 ) => KW 53 / 2004");
      // GetWeek returns only the number: 1 and 2 January 2005 give 53 although their Year is 2005,
      // so a caller that needs the year a week belongs to cannot read it from the date's Year.
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2005, 1, 1)), "GetWeek ( 2005, 01, 01 ) => KW 53 / 2004");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2005, 1, 2)), "GetWeek ( 2005, 01, 02 ) => KW 53 / 2004");
      // Monday 3 January 2005 opens the first week holding at least four days of 2005, so it is
      // week 1. The number changes from a Sunday to a Monday, which here is two days after New
      // Year.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2005, 1, 3)), "GetWeek ( 2005, 01, 03 ) => KW 01 / 2005");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2005, 1, 4)), "GetWeek ( 2005, 01, 04 ) => KW 01 / 2005");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2005, 1, 5)), "GetWeek ( 2005, 01, 05 ) => KW 01 / 2005");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2005, 1, 6)), "GetWeek ( 2005, 01, 06 ) => KW 01 / 2005");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2005, 1, 7)), "GetWeek ( 2005, 01, 07 ) => KW 01 / 2005");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2005, 1, 8)), "GetWeek ( 2005, 01, 08 ) => KW 01 / 2005");
      // 2005 has 52 weeks, so its last week, 26 December 2005 to 1 January 2006, is week 52, and
      // Sunday 1 January 2006 is still counted in it.
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2005, 12, 28)), "GetWeek ( 2005, 12, 28 ) => KW 52 / 2005");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2005, 12, 29)), "GetWeek ( 2005, 12, 29 ) => KW 52 / 2005");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2005, 12, 30)), "GetWeek ( 2005, 12, 30 ) => KW 52 / 2005");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2005, 12, 31)), "GetWeek ( 2005, 12, 31 ) => KW 52 / 2005");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2006, 1, 1)), "GetWeek ( 2006, 01, 01 ) => KW 52 / 2005");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2006, 1, 2)), "GetWeek ( 2006, 01, 02 ) => KW 01 / 2006");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2006, 1, 3)), "GetWeek ( 2006, 01, 03 ) => KW 01 / 2006");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2006, 1, 4)), "GetWeek ( 2006, 01, 04 ) => KW 01 / 2006");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2006, 1, 5)), "GetWeek ( 2006, 01, 05 ) => KW 01 / 2006");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2006, 1, 6)), "GetWeek ( 2006, 01, 06 ) => KW 01 / 2006");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2006, 1, 7)), "GetWeek ( 2006, 01, 07 ) => KW 01 / 2006");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2006, 1, 8)), "GetWeek ( 2006, 01, 08 ) => KW 01 / 2006");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2006, 12, 28)), "GetWeek ( 2006, 12, 28 ) => KW 52 / 2006");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2006, 12, 29)), "GetWeek ( 2006, 12, 29 ) => KW 52 / 2006");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2006, 12, 30)), "GetWeek ( 2006, 12, 30 ) => KW 52 / 2006");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2006, 12, 31)), "GetWeek ( 2006, 12, 31 ) => KW 52 / 2006");
      // 1 January 2007 is a Monday, so here week 1 starts exactly on New Year, and the Sunday
      // before, 31 December 2006, ends week 52.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2007, 1, 1)), "GetWeek ( 2007, 01, 01 ) => KW 01 / 2007");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2007, 1, 2)), "GetWeek ( 2007, 01, 02 ) => KW 01 / 2007");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2007, 1, 3)), "GetWeek ( 2007, 01, 03 ) => KW 01 / 2007");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2007, 1, 4)), "GetWeek ( 2007, 01, 04 ) => KW 01 / 2007");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2007, 1, 5)), "GetWeek ( 2007, 01, 05 ) => KW 01 / 2007");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2007, 1, 6)), "GetWeek ( 2007, 01, 06 ) => KW 01 / 2007");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2007, 1, 7)), "GetWeek ( 2007, 01, 07 ) => KW 01 / 2007");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2007, 1, 8)), "GetWeek ( 2007, 01, 08 ) => KW 02 / 2007");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2007, 12, 28)), "GetWeek ( 2007, 12, 28 ) => KW 52 / 2007");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2007, 12, 29)), "GetWeek ( 2007, 12, 29 ) => KW 52 / 2007");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2007, 12, 30)), "GetWeek ( 2007, 12, 30 ) => KW 52 / 2007");
      // Week 1 can also begin in December: Monday 31 December 2007 starts a week whose other six
      // days are in 2008, so it is week 1 of 2008, while the Sunday before stays in week 52.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2007, 12, 31)), "GetWeek ( 2007, 12, 31 ) => KW 01 / 2008");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 1, 1)), "GetWeek ( 2008, 01, 01 ) => KW 01 / 2008");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 1, 2)), "GetWeek ( 2008, 01, 02 ) => KW 01 / 2008");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 1, 3)), "GetWeek ( 2008, 01, 03 ) => KW 01 / 2008");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 1, 4)), "GetWeek ( 2008, 01, 04 ) => KW 01 / 2008");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 1, 5)), "GetWeek ( 2008, 01, 05 ) => KW 01 / 2008");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 1, 6)), "GetWeek ( 2008, 01, 06 ) => KW 01 / 2008");
      // 2008 began on a Tuesday, so week 1 holds 31 December 2007 and the first six days of 2008,
      // and Monday 7 January starts week 2.
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2008, 1, 7)), "GetWeek ( 2008, 01, 07 ) => KW 02 / 2008");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2008, 1, 8)), "GetWeek ( 2008, 01, 08 ) => KW 02 / 2008");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2008, 12, 28)), "GetWeek ( 2008, 12, 28 ) => KW 52 / 2008");
      // 28 December 2008 is a Sunday, so the next day already opens week 1 of 2009 and three
      // December days belong to it.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 12, 29)), "GetWeek ( 2008, 12, 29 ) => KW 01 / 2009");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 12, 30)), "GetWeek ( 2008, 12, 30 ) => KW 01 / 2009");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2008, 12, 31)), "GetWeek ( 2008, 12, 31 ) => KW 01 / 2009");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2009, 1, 1)), "GetWeek ( 2009, 01, 01 ) => KW 01 / 2009");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2009, 1, 2)), "GetWeek ( 2009, 01, 02 ) => KW 01 / 2009");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2009, 1, 3)), "GetWeek ( 2009, 01, 03 ) => KW 01 / 2009");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2009, 1, 4)), "GetWeek ( 2009, 01, 04 ) => KW 01 / 2009");
      // Week 1 of 2009 ran from 29 December 2008 to Sunday 4 January, so Monday 5 January is
      // already week 2.
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2009, 1, 5)), "GetWeek ( 2009, 01, 05 ) => KW 02 / 2009");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2009, 1, 6)), "GetWeek ( 2009, 01, 06 ) => KW 02 / 2009");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2009, 1, 7)), "GetWeek ( 2009, 01, 07 ) => KW 02 / 2009");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2009, 1, 8)), "GetWeek ( 2009, 01, 08 ) => KW 02 / 2009");
      // 2009 also began on a Thursday and has 53 weeks; its week 53 runs from 28 December 2009 to
      // Sunday 3 January 2010, so the first three days of 2010 return 53.
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2009, 12, 28)), "GetWeek ( 2009, 12, 28 ) => KW 53 / 2009");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2009, 12, 29)), "GetWeek ( 2009, 12, 29 ) => KW 53 / 2009");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2009, 12, 30)), "GetWeek ( 2009, 12, 30 ) => KW 53 / 2009");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2009, 12, 31)), "GetWeek ( 2009, 12, 31 ) => KW 53 / 2009");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2010, 1, 1)), "GetWeek ( 2010, 01, 01 ) => KW 53 / 2009");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2010, 1, 2)), "GetWeek ( 2010, 01, 02 ) => KW 53 / 2009");
      Assert.AreEqual(53, RelativeDateParser.GetWeek(new DateTime(2010, 1, 3)), "GetWeek ( 2010, 01, 03 ) => KW 53 / 2009");
      // Monday 4 January 2010 is the first Monday of 2010 and starts week 1.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2010, 1, 4)), "GetWeek ( 2010, 01, 04 ) => KW 01 / 2010");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2010, 1, 5)), "GetWeek ( 2010, 01, 05 ) => KW 01 / 2010");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2010, 1, 6)), "GetWeek ( 2010, 01, 06 ) => KW 01 / 2010");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2010, 1, 7)), "GetWeek ( 2010, 01, 07 ) => KW 01 / 2010");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2010, 1, 8)), "GetWeek ( 2010, 01, 08 ) => KW 01 / 2010");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2010, 12, 28)), "GetWeek ( 2010, 12, 28 ) => KW 52 / 2010");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2010, 12, 29)), "GetWeek ( 2010, 12, 29 ) => KW 52 / 2010");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2010, 12, 30)), "GetWeek ( 2010, 12, 30 ) => KW 52 / 2010");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2010, 12, 31)), "GetWeek ( 2010, 12, 31 ) => KW 52 / 2010");
      // 2011 starts on a Saturday, so 1 and 2 January 2011 stay in week 52 of 2010 and week 1
      // starts on Monday 3 January.
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2011, 1, 1)), "GetWeek ( 2011, 01, 01 ) => KW 52 / 2010");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2011, 1, 2)), "GetWeek ( 2011, 01, 02 ) => KW 52 / 2010");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2011, 1, 3)), "GetWeek ( 2011, 01, 03 ) => KW 01 / 2011");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2011, 1, 4)), "GetWeek ( 2011, 01, 04 ) => KW 01 / 2011");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2011, 1, 5)), "GetWeek ( 2011, 01, 05 ) => KW 01 / 2011");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2011, 1, 6)), "GetWeek ( 2011, 01, 06 ) => KW 01 / 2011");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2011, 1, 7)), "GetWeek ( 2011, 01, 07 ) => KW 01 / 2011");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2011, 1, 8)), "GetWeek ( 2011, 01, 08 ) => KW 01 / 2011");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2011, 12, 28)), "GetWeek ( 2011, 12, 28 ) => KW 52 / 2011");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2011, 12, 29)), "GetWeek ( 2011, 12, 29 ) => KW 52 / 2011");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2011, 12, 30)), "GetWeek ( 2011, 12, 30 ) => KW 52 / 2011");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2011, 12, 31)), "GetWeek ( 2011, 12, 31 ) => KW 52 / 2011");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2012, 1, 1)), "GetWeek ( 2012, 01, 01 ) => KW 52 / 2011");
      // 2012 starts on a Sunday, which belongs to week 52 of 2011; Monday 2 January 2012 opens
      // week 1.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2012, 1, 2)), "GetWeek ( 2012, 01, 02 ) => KW 01 / 2012");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2012, 1, 3)), "GetWeek ( 2012, 01, 03 ) => KW 01 / 2012");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2012, 1, 4)), "GetWeek ( 2012, 01, 04 ) => KW 01 / 2012");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2012, 1, 5)), "GetWeek ( 2012, 01, 05 ) => KW 01 / 2012");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2012, 1, 6)), "GetWeek ( 2012, 01, 06 ) => KW 01 / 2012");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2012, 1, 7)), "GetWeek ( 2012, 01, 07 ) => KW 01 / 2012");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2012, 1, 8)), "GetWeek ( 2012, 01, 08 ) => KW 01 / 2012");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2012, 12, 28)), "GetWeek ( 2012, 12, 28 ) => KW 52 / 2012");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2012, 12, 29)), "GetWeek ( 2012, 12, 29 ) => KW 52 / 2012");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2012, 12, 30)), "GetWeek ( 2012, 12, 30 ) => KW 52 / 2012");
      // 2012's own weeks end on Sunday 30 December, so Monday 31 December 2012 opens week 1 of
      // 2013.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2012, 12, 31)), "GetWeek ( 2012, 12, 31 ) => KW 01 / 2013");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2013, 1, 1)), "GetWeek ( 2013, 01, 01 ) => KW 01 / 2013");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2013, 1, 2)), "GetWeek ( 2013, 01, 02 ) => KW 01 / 2013");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2013, 1, 3)), "GetWeek ( 2013, 01, 03 ) => KW 01 / 2013");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2013, 1, 4)), "GetWeek ( 2013, 01, 04 ) => KW 01 / 2013");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2013, 1, 5)), "GetWeek ( 2013, 01, 05 ) => KW 01 / 2013");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2013, 1, 6)), "GetWeek ( 2013, 01, 06 ) => KW 01 / 2013");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2013, 1, 7)), "GetWeek ( 2013, 01, 07 ) => KW 02 / 2013");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2013, 1, 8)), "GetWeek ( 2013, 01, 08 ) => KW 02 / 2013");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2013, 12, 28)), "GetWeek ( 2013, 12, 28 ) => KW 52 / 2013");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2013, 12, 29)), "GetWeek ( 2013, 12, 29 ) => KW 52 / 2013");
      // 30 and 31 December 2013 already count as week 1 of 2014, so the number seen for a late
      // December date can be 1 as well as 52 or 53.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2013, 12, 30)), "GetWeek ( 2013, 12, 30 ) => KW 01 / 2014");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2013, 12, 31)), "GetWeek ( 2013, 12, 31 ) => KW 01 / 2014");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2014, 1, 1)), "GetWeek ( 2014, 01, 01 ) => KW 01 / 2014");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2014, 1, 2)), "GetWeek ( 2014, 01, 02 ) => KW 01 / 2014");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2014, 1, 3)), "GetWeek ( 2014, 01, 03 ) => KW 01 / 2014");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2014, 1, 4)), "GetWeek ( 2014, 01, 04 ) => KW 01 / 2014");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2014, 1, 5)), "GetWeek ( 2014, 01, 05 ) => KW 01 / 2014");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2014, 1, 6)), "GetWeek ( 2014, 01, 06 ) => KW 02 / 2014");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2014, 1, 7)), "GetWeek ( 2014, 01, 07 ) => KW 02 / 2014");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2014, 1, 8)), "GetWeek ( 2014, 01, 08 ) => KW 02 / 2014");
      Assert.AreEqual(52, RelativeDateParser.GetWeek(new DateTime(2014, 12, 28)), "GetWeek ( 2014, 12, 28 ) => KW 52 / 2014");
      // Same pattern for 2014: 29 to 31 December are week 1 of 2015, and the following Monday, 5
      // January 2015, starts week 2.
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2014, 12, 29)), "GetWeek ( 2014, 12, 29 ) => KW 01 / 2015");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2014, 12, 30)), "GetWeek ( 2014, 12, 30 ) => KW 01 / 2015");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2014, 12, 31)), "GetWeek ( 2014, 12, 31 ) => KW 01 / 2015");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2015, 1, 1)), "GetWeek ( 2015, 01, 01 ) => KW 01 / 2015");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2015, 1, 2)), "GetWeek ( 2015, 01, 02 ) => KW 01 / 2015");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2015, 1, 3)), "GetWeek ( 2015, 01, 03 ) => KW 01 / 2015");
      Assert.AreEqual(01, RelativeDateParser.GetWeek(new DateTime(2015, 1, 4)), "GetWeek ( 2015, 01, 04 ) => KW 01 / 2015");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2015, 1, 5)), "GetWeek ( 2015, 01, 05 ) => KW 02 / 2015");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2015, 1, 6)), "GetWeek ( 2015, 01, 06 ) => KW 02 / 2015");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2015, 1, 7)), "GetWeek ( 2015, 01, 07 ) => KW 02 / 2015");
      Assert.AreEqual(02, RelativeDateParser.GetWeek(new DateTime(2015, 1, 8)), "GetWeek ( 2015, 01, 08 ) => KW 02 / 2015");
      // This group checks FirstDateInWeek at the same year changes. In each block start is the
      // Monday of the week holding 28 December, ende is the Monday of the following week and,
      // where set, crws is the Monday after that; here ende names a week start, not an end. Each
      // block begins at 28 December because under the first-four-day-week rule that day always
      // lies in the last week of its year.
      start = new DateTime(2004, 12, 27);
      ende = new DateTime(2005, 1, 3);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2004, 12, 28)), "FirstDateInWeek ( 2004, 12, 28 ) => 2004, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2004, 12, 29)), "FirstDateInWeek ( 2004, 12, 29 ) => 2004, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2004, 12, 30)), "FirstDateInWeek ( 2004, 12, 30 ) => 2004, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2004, 12, 31)), "FirstDateInWeek ( 2004, 12, 31 ) => 2004, 12, 27");
      // January dates can map back to a December Monday: 1 and 2 January 2005 belong to the week
      // that started on 27 December 2004.
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 1, 1)), "FirstDateInWeek ( 2005, 01, 01 ) => 2004, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 1, 2)), "FirstDateInWeek ( 2005, 01, 02 ) => 2004, 12, 27");
      // Monday 3 January 2005 must map to itself, and every later day through Saturday 8 January
      // maps back to it.
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 1, 3)), "FirstDateInWeek ( 2005, 01, 03 ) => 2005, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 1, 4)), "FirstDateInWeek ( 2005, 01, 04 ) => 2005, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 1, 5)), "FirstDateInWeek ( 2005, 01, 05 ) => 2005, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 1, 6)), "FirstDateInWeek ( 2005, 01, 06 ) => 2005, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 1, 7)), "FirstDateInWeek ( 2005, 01, 07 ) => 2005, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 1, 8)), "FirstDateInWeek ( 2005, 01, 08 ) => 2005, 01, 03");
      start = new DateTime(2005, 12, 26);
      ende = new DateTime(2006, 1, 2);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 12, 28)), "FirstDateInWeek ( 2005, 12, 28 ) => 2005, 12, 26");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 12, 29)), "FirstDateInWeek ( 2005, 12, 29 ) => 2005, 12, 26");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 12, 30)), "FirstDateInWeek ( 2005, 12, 30 ) => 2005, 12, 26");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2005, 12, 31)), "FirstDateInWeek ( 2005, 12, 31 ) => 2005, 12, 26");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 1, 1)), "FirstDateInWeek ( 2006, 01, 01 ) => 2005, 12, 26");
      // 1 January 2006 is a Sunday and maps back to 26 December 2005, while Monday 2 January 2006
      // maps to itself.
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 1, 2)), "FirstDateInWeek ( 2006, 01, 02 ) => 2006, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 1, 3)), "FirstDateInWeek ( 2006, 01, 03 ) => 2006, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 1, 4)), "FirstDateInWeek ( 2006, 01, 04 ) => 2006, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 1, 5)), "FirstDateInWeek ( 2006, 01, 05 ) => 2006, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 1, 6)), "FirstDateInWeek ( 2006, 01, 06 ) => 2006, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 1, 7)), "FirstDateInWeek ( 2006, 01, 07 ) => 2006, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 1, 8)), "FirstDateInWeek ( 2006, 01, 08 ) => 2006, 01, 02");
      // The 2006/07 block needs three Mondays: 25 December, 1 January and 8 January. crws holds
      // the third, so the Monday starting the second week of January is checked as well.
      start = new DateTime(2006, 12, 25);
      ende = new DateTime(2007, 1, 1);
      DateTime crws = new DateTime(2007, 1, 8);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 12, 28)), "FirstDateInWeek ( 2006, 12, 28 ) => 2006, 12, 25");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 12, 29)), "FirstDateInWeek ( 2006, 12, 29 ) => 2006, 12, 25");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 12, 30)), "FirstDateInWeek ( 2006, 12, 30 ) => 2006, 12, 25");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2006, 12, 31)), "FirstDateInWeek ( 2006, 12, 31 ) => 2006, 12, 25");
      // 1 January 2007 is a Monday, so the result switches from the December Monday to New Year's
      // Day itself exactly at the year change.
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 1, 1)), "FirstDateInWeek ( 2007, 01, 01 ) => 2007, 01, 01");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 1, 2)), "FirstDateInWeek ( 2007, 01, 02 ) => 2007, 01, 01");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 1, 3)), "FirstDateInWeek ( 2007, 01, 03 ) => 2007, 01, 01");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 1, 4)), "FirstDateInWeek ( 2007, 01, 04 ) => 2007, 01, 01");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 1, 5)), "FirstDateInWeek ( 2007, 01, 05 ) => 2007, 01, 01");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 1, 6)), "FirstDateInWeek ( 2007, 01, 06 ) => 2007, 01, 01");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 1, 7)), "FirstDateInWeek ( 2007, 01, 07 ) => 2007, 01, 01");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 1, 8)), "FirstDateInWeek ( 2007, 01, 08 ) => 2007, 01, 08");
      start = new DateTime(2007, 12, 24);
      ende = new DateTime(2007, 12, 31);
      crws = new DateTime(2008, 1, 7);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 12, 28)), "FirstDateInWeek ( 2007, 12, 28 ) => 2007, 12, 24");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 12, 29)), "FirstDateInWeek ( 2007, 12, 29 ) => 2007, 12, 24");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 12, 30)), "FirstDateInWeek ( 2007, 12, 30 ) => 2007, 12, 24");
      // Monday 31 December 2007 maps to itself, and the following dates up to Sunday 6 January
      // 2008 map back to it across the year change.
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2007, 12, 31)), "FirstDateInWeek ( 2007, 12, 31 ) => 2007, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 1, 1)), "FirstDateInWeek ( 2008, 01, 01 ) => 2007, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 1, 2)), "FirstDateInWeek ( 2008, 01, 02 ) => 2007, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 1, 3)), "FirstDateInWeek ( 2008, 01, 03 ) => 2007, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 1, 4)), "FirstDateInWeek ( 2008, 01, 04 ) => 2007, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 1, 5)), "FirstDateInWeek ( 2008, 01, 05 ) => 2007, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 1, 6)), "FirstDateInWeek ( 2008, 01, 06 ) => 2007, 12, 31");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 1, 7)), "FirstDateInWeek ( 2008, 01, 07 ) => 2008, 01, 07");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 1, 8)), "FirstDateInWeek ( 2008, 01, 08 ) => 2008, 01, 07");
      // For 2008/09 start is 22 December, because 28 December 2008 is a Sunday and its week began
      // six days earlier; from Monday 29 December on, the week start is 29 December.
      start = new DateTime(2008, 12, 22);
      ende = new DateTime(2008, 12, 29);
      crws = new DateTime(2009, 1, 5);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 12, 28)), "FirstDateInWeek ( 2008, 12, 28 ) => 2008, 12, 22");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 12, 29)), "FirstDateInWeek ( 2008, 12, 29 ) => 2008, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 12, 30)), "FirstDateInWeek ( 2008, 12, 30 ) => 2008, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2008, 12, 31)), "FirstDateInWeek ( 2008, 12, 31 ) => 2008, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 1, 1)), "FirstDateInWeek ( 2009, 01, 01 ) => 2008, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 1, 2)), "FirstDateInWeek ( 2009, 01, 02 ) => 2008, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 1, 3)), "FirstDateInWeek ( 2009, 01, 03 ) => 2008, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 1, 4)), "FirstDateInWeek ( 2009, 01, 04 ) => 2008, 12, 29");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 1, 5)), "FirstDateInWeek ( 2009, 01, 05 ) => 2009, 01, 5");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 1, 6)), "FirstDateInWeek ( 2009, 01, 06 ) => 2009, 01, 5");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 1, 7)), "FirstDateInWeek ( 2009, 01, 07 ) => 2009, 01, 5");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 1, 8)), "FirstDateInWeek ( 2009, 01, 08 ) => 2009, 01, 5");
      // 28 December 2009 is a Monday, so start equals the first probe date and every day through
      // Sunday 3 January 2010 maps back into 2009.
      start = new DateTime(2009, 12, 28);
      ende = new DateTime(2010, 1, 4);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 12, 28)), "FirstDateInWeek ( 2009, 12, 28 ) => 2009, 12, 28");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 12, 29)), "FirstDateInWeek ( 2009, 12, 29 ) => 2009, 12, 28");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 12, 30)), "FirstDateInWeek ( 2009, 12, 30 ) => 2009, 12, 28");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2009, 12, 31)), "FirstDateInWeek ( 2009, 12, 31 ) => 2009, 12, 28");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 1, 1)), "FirstDateInWeek ( 2010, 01, 01 ) => 2009, 12, 28");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 1, 2)), "FirstDateInWeek ( 2010, 01, 02 ) => 2009, 12, 28");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 1, 3)), "FirstDateInWeek ( 2010, 01, 03 ) => 2009, 12, 28");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 1, 4)), "FirstDateInWeek ( 2010, 01, 04 ) => 2010, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 1, 5)), "FirstDateInWeek ( 2010, 01, 05 ) => 2010, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 1, 6)), "FirstDateInWeek ( 2010, 01, 06 ) => 2010, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 1, 7)), "FirstDateInWeek ( 2010, 01, 07 ) => 2010, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 1, 8)), "FirstDateInWeek ( 2010, 01, 08 ) => 2010, 01, 04");
      start = new DateTime(2010, 12, 27);
      ende = new DateTime(2011, 1, 3);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 12, 28)), "FirstDateInWeek ( 2010, 12, 28 ) => 2010, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 12, 29)), "FirstDateInWeek ( 2010, 12, 29 ) => 2010, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 12, 30)), "FirstDateInWeek ( 2010, 12, 30 ) => 2010, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2010, 12, 31)), "FirstDateInWeek ( 2010, 12, 31 ) => 2010, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 1, 1)), "FirstDateInWeek ( 2011, 01, 01 ) => 2010, 12, 27");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 1, 2)), "FirstDateInWeek ( 2011, 01, 02 ) => 2010, 12, 27");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 1, 3)), "FirstDateInWeek ( 2011, 01, 03 ) => 2011, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 1, 4)), "FirstDateInWeek ( 2011, 01, 04 ) => 2011, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 1, 5)), "FirstDateInWeek ( 2011, 01, 05 ) => 2011, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 1, 6)), "FirstDateInWeek ( 2011, 01, 06 ) => 2011, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 1, 7)), "FirstDateInWeek ( 2011, 01, 07 ) => 2011, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 1, 8)), "FirstDateInWeek ( 2011, 01, 08 ) => 2011, 01, 03");
      start = new DateTime(2011, 12, 26);
      ende = new DateTime(2012, 1, 2);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 12, 28)), "FirstDateInWeek ( 2011, 12, 28 ) => 2011, 12, 26");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 12, 29)), "FirstDateInWeek ( 2011, 12, 29 ) => 2011, 12, 26");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 12, 30)), "FirstDateInWeek ( 2011, 12, 30 ) => 2011, 12, 26");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2011, 12, 31)), "FirstDateInWeek ( 2011, 12, 31 ) => 2011, 12, 26");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 1, 1)), "FirstDateInWeek ( 2012, 01, 01 ) => 2011, 12, 26");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 1, 2)), "FirstDateInWeek ( 2012, 01, 02 ) => 2012, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 1, 3)), "FirstDateInWeek ( 2012, 01, 03 ) => 2012, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 1, 4)), "FirstDateInWeek ( 2012, 01, 04 ) => 2012, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 1, 5)), "FirstDateInWeek ( 2012, 01, 05 ) => 2012, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 1, 6)), "FirstDateInWeek ( 2012, 01, 06 ) => 2012, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 1, 7)), "FirstDateInWeek ( 2012, 01, 07 ) => 2012, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 1, 8)), "FirstDateInWeek ( 2012, 01, 08 ) => 2012, 01, 02");
      // 2012/13 follows the 2007/08 pattern: Monday 31 December 2012 stays the week start until
      // Sunday 6 January 2013, and 7 January starts the next week.
      start = new DateTime(2012, 12, 24);
      ende = new DateTime(2012, 12, 31);
      crws = new DateTime(2013, 1, 7);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 12, 28)), "FirstDateInWeek ( 2012, 12, 28 ) => 2012, 12, 24");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 12, 29)), "FirstDateInWeek ( 2012, 12, 29 ) => 2012, 12, 24");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 12, 30)), "FirstDateInWeek ( 2012, 12, 30 ) => 2012, 12, 24");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2012, 12, 31)), "FirstDateInWeek ( 2012, 12, 31 ) => 2012, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 1, 1)), "FirstDateInWeek ( 2013, 01, 01 ) => 2012, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 1, 2)), "FirstDateInWeek ( 2013, 01, 02 ) => 2012, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 1, 3)), "FirstDateInWeek ( 2013, 01, 03 ) => 2012, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 1, 4)), "FirstDateInWeek ( 2013, 01, 04 ) => 2012, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 1, 5)), "FirstDateInWeek ( 2013, 01, 05 ) => 2012, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 1, 6)), "FirstDateInWeek ( 2013, 01, 06 ) => 2012, 12, 31");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 1, 7)), "FirstDateInWeek ( 2013, 01, 07 ) => 2013, 01, 07");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 1, 8)), "FirstDateInWeek ( 2013, 01, 08 ) => 2013, 01, 07");
      // 28 and 29 December 2013 map to Monday 23 December; 30 December starts the next week, which
      // also holds the first five days of 2014.
      start = new DateTime(2013, 12, 23);
      ende = new DateTime(2013, 12, 30);
      crws = new DateTime(2014, 1, 6);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 12, 28)), "FirstDateInWeek ( 2013, 12, 28 ) => 2013, 12, 23");
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 12, 29)), "FirstDateInWeek ( 2013, 12, 29 ) => 2013, 12, 23");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 12, 30)), "FirstDateInWeek ( 2013, 12, 30 ) => 2013, 12, 30");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2013, 12, 31)), "FirstDateInWeek ( 2013, 12, 31 ) => 2013, 12, 30");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 1, 1)), "FirstDateInWeek ( 2014, 01, 01 ) => 2013, 12, 30");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 1, 2)), "FirstDateInWeek ( 2014, 01, 02 ) => 2013, 12, 30");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 1, 3)), "FirstDateInWeek ( 2014, 01, 03 ) => 2013, 12, 30");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 1, 4)), "FirstDateInWeek ( 2014, 01, 04 ) => 2013, 12, 30");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 1, 5)), "FirstDateInWeek ( 2014, 01, 05 ) => 2013, 12, 30");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 1, 6)), "FirstDateInWeek ( 2014, 01, 06 ) => 2014, 01, 06");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 1, 7)), "FirstDateInWeek ( 2014, 01, 07 ) => 2014, 01, 06");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 1, 8)), "FirstDateInWeek ( 2014, 01, 08 ) => 2014, 01, 06");
      // 28 December 2014 is a Sunday and maps back to 22 December; Monday 29 December starts the
      // week containing 1 to 4 January 2015.
      start = new DateTime(2014, 12, 22);
      ende = new DateTime(2014, 12, 29);
      crws = new DateTime(2015, 1, 5);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 12, 28)), "FirstDateInWeek ( 2014, 12, 28 ) => 2014, 12, 22");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 12, 29)), "FirstDateInWeek ( 2014, 12, 29 ) => 2014, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 12, 30)), "FirstDateInWeek ( 2014, 12, 30 ) => 2014, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2014, 12, 31)), "FirstDateInWeek ( 2014, 12, 31 ) => 2014, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2015, 1, 1)), "FirstDateInWeek ( 2015, 01, 01 ) => 2014, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2015, 1, 2)), "FirstDateInWeek ( 2015, 01, 02 ) => 2014, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2015, 1, 3)), "FirstDateInWeek ( 2015, 01, 03 ) => 2014, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.FirstDateInWeek(new DateTime(2015, 1, 4)), "FirstDateInWeek ( 2015, 01, 04 ) => 2014, 12, 29");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2015, 1, 5)), "FirstDateInWeek ( 2015, 01, 05 ) => 2015, 01, 05");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2015, 1, 6)), "FirstDateInWeek ( 2015, 01, 06 ) => 2015, 01, 05");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2015, 1, 7)), "FirstDateInWeek ( 2015, 01, 07 ) => 2015, 01, 05");
      Assert.AreEqual(crws, RelativeDateParser.FirstDateInWeek(new DateTime(2015, 1, 8)), "FirstDateInWeek ( 2015, 01, 08 ) => 2015, 01, 05");
      // This group checks LastDateInWeek at the same year changes. Here start is the Sunday ending
      // the week that holds 28 December, ende is the Sunday one week later and crws the Sunday
      // after that, so within a block the expected results lie seven days apart.
      start = new DateTime(2005, 1, 2);
      ende = new DateTime(2005, 1, 9);
      // December dates in a week that ends in January get the January Sunday: 28 December 2004
      // maps forward to Sunday 2 January 2005.
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2004, 12, 28)), "LastDateInWeek ( 2004, 12, 28 ) => 2005, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2004, 12, 29)), "LastDateInWeek ( 2004, 12, 29 ) => 2005, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2004, 12, 30)), "LastDateInWeek ( 2004, 12, 30 ) => 2005, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2004, 12, 31)), "LastDateInWeek ( 2004, 12, 31 ) => 2005, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2005, 1, 1)), "LastDateInWeek ( 2005, 01, 01 ) => 2005, 01, 02");
      // A Sunday maps to itself; the next day, Monday 3 January 2005, already maps to Sunday 9
      // January.
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2005, 1, 2)), "LastDateInWeek ( 2005, 01, 02 ) => 2005, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2005, 1, 3)), "LastDateInWeek ( 2005, 01, 03 ) => 2005, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2005, 1, 4)), "LastDateInWeek ( 2005, 01, 04 ) => 2005, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2005, 1, 5)), "LastDateInWeek ( 2005, 01, 05 ) => 2005, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2005, 1, 6)), "LastDateInWeek ( 2005, 01, 06 ) => 2005, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2005, 1, 7)), "LastDateInWeek ( 2005, 01, 07 ) => 2005, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2005, 1, 8)), "LastDateInWeek ( 2005, 01, 08 ) => 2005, 01, 09");
      start = new DateTime(2006, 1, 1);
      ende = new DateTime(2006, 1, 8);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2005, 12, 28)), "LastDateInWeek ( 2005, 12, 28 ) => 2006, 01, 01");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2005, 12, 29)), "LastDateInWeek ( 2005, 12, 29 ) => 2006, 01, 01");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2005, 12, 30)), "LastDateInWeek ( 2005, 12, 30 ) => 2006, 01, 01");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2005, 12, 31)), "LastDateInWeek ( 2005, 12, 31 ) => 2006, 01, 01");
      // 1 January 2006 is a Sunday, so it is its own week end, while Monday 2 January moves on to
      // Sunday 8 January.
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2006, 1, 1)), "LastDateInWeek ( 2006, 01, 01 ) => 2006, 01, 01");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2006, 1, 2)), "LastDateInWeek ( 2006, 01, 02 ) => 2006, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2006, 1, 3)), "LastDateInWeek ( 2006, 01, 03 ) => 2006, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2006, 1, 4)), "LastDateInWeek ( 2006, 01, 04 ) => 2006, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2006, 1, 5)), "LastDateInWeek ( 2006, 01, 05 ) => 2006, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2006, 1, 6)), "LastDateInWeek ( 2006, 01, 06 ) => 2006, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2006, 1, 7)), "LastDateInWeek ( 2006, 01, 07 ) => 2006, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2006, 1, 8)), "LastDateInWeek ( 2006, 01, 08 ) => 2006, 01, 08");
      // 31 December 2006 is a Sunday, so in the 2006/07 block the first week end stays in December
      // and the next two, 7 and 14 January 2007, are both in January.
      start = new DateTime(2006, 12, 31);
      ende = new DateTime(2007, 1, 7);
      crws = new DateTime(2007, 1, 14);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2006, 12, 28)), "LastDateInWeek ( 2006, 12, 28 ) => 2006, 12, 31");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2006, 12, 29)), "LastDateInWeek ( 2006, 12, 29 ) => 2006, 12, 31");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2006, 12, 30)), "LastDateInWeek ( 2006, 12, 30 ) => 2006, 12, 31");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2006, 12, 31)), "LastDateInWeek ( 2006, 12, 31 ) => 2006, 12, 31");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2007, 1, 1)), "LastDateInWeek ( 2007, 01, 01 ) => 2007, 01, 07");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2007, 1, 2)), "LastDateInWeek ( 2007, 01, 02 ) => 2007, 01, 07");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2007, 1, 3)), "LastDateInWeek ( 2007, 01, 03 ) => 2007, 01, 07");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2007, 1, 4)), "LastDateInWeek ( 2007, 01, 04 ) => 2007, 01, 07");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2007, 1, 5)), "LastDateInWeek ( 2007, 01, 05 ) => 2007, 01, 07");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2007, 1, 6)), "LastDateInWeek ( 2007, 01, 06 ) => 2007, 01, 07");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2007, 1, 7)), "LastDateInWeek ( 2007, 01, 07 ) => 2007, 01, 07");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2007, 1, 8)), "LastDateInWeek ( 2007, 01, 08 ) => 2007, 01, 14");
      start = new DateTime(2007, 12, 30);
      ende = new DateTime(2008, 1, 6);
      crws = new DateTime(2008, 1, 13);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2007, 12, 28)), "LastDateInWeek ( 2007, 12, 28 ) => 2007, 12, 30");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2007, 12, 29)), "LastDateInWeek ( 2007, 12, 29 ) => 2007, 12, 30");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2007, 12, 30)), "LastDateInWeek ( 2007, 12, 30 ) => 2007, 12, 30");
      // From Monday 31 December 2007 on, the result is Sunday 6 January 2008, the end of the week
      // that GetWeek numbers 1 of 2008.
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2007, 12, 31)), "LastDateInWeek ( 2007, 12, 31 ) => 2008, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 1, 1)), "LastDateInWeek ( 2008, 01, 01 ) => 2008, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 1, 2)), "LastDateInWeek ( 2008, 01, 02 ) => 2008, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 1, 3)), "LastDateInWeek ( 2008, 01, 03 ) => 2008, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 1, 4)), "LastDateInWeek ( 2008, 01, 04 ) => 2008, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 1, 5)), "LastDateInWeek ( 2008, 01, 05 ) => 2008, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 1, 6)), "LastDateInWeek ( 2008, 01, 06 ) => 2008, 01, 06");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2008, 1, 7)), "LastDateInWeek ( 2008, 01, 07 ) => 2008, 01, 13");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2008, 1, 8)), "LastDateInWeek ( 2008, 01, 08 ) => 2008, 01, 13");
      // 28 December 2008 is a Sunday and maps to itself; from the next day on, the week end is
      // Sunday 4 January 2009.
      start = new DateTime(2008, 12, 28);
      ende = new DateTime(2009, 1, 4);
      crws = new DateTime(2009, 1, 11);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2008, 12, 28)), "LastDateInWeek ( 2008, 12, 28 ) => 2008, 12, 28");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 12, 29)), "LastDateInWeek ( 2008, 12, 29 ) => 2009, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 12, 30)), "LastDateInWeek ( 2008, 12, 30 ) => 2009, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2008, 12, 31)), "LastDateInWeek ( 2008, 12, 31 ) => 2009, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2009, 1, 1)), "LastDateInWeek ( 2009, 01, 01 ) => 2009, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2009, 1, 2)), "LastDateInWeek ( 2009, 01, 02 ) => 2009, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2009, 1, 3)), "LastDateInWeek ( 2009, 01, 03 ) => 2009, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2009, 1, 4)), "LastDateInWeek ( 2009, 01, 04 ) => 2009, 01, 04");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2009, 1, 5)), "LastDateInWeek ( 2009, 01, 05 ) => 2009, 01, 11");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2009, 1, 6)), "LastDateInWeek ( 2009, 01, 06 ) => 2009, 01, 11");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2009, 1, 7)), "LastDateInWeek ( 2009, 01, 07 ) => 2009, 01, 11");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2009, 1, 8)), "LastDateInWeek ( 2009, 01, 08 ) => 2009, 01, 11");
      // The 53rd week of 2009 ends on Sunday 3 January 2010, so every date from 28 December 2009
      // up to that Sunday maps to it.
      start = new DateTime(2010, 1, 3);
      ende = new DateTime(2010, 1, 10);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2009, 12, 28)), "LastDateInWeek ( 2009, 12, 28 ) => 2010, 01, 03");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2009, 12, 29)), "LastDateInWeek ( 2009, 12, 29 ) => 2010, 01, 03");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2009, 12, 30)), "LastDateInWeek ( 2009, 12, 30 ) => 2010, 01, 03");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2009, 12, 31)), "LastDateInWeek ( 2009, 12, 31 ) => 2010, 01, 03");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2010, 1, 1)), "LastDateInWeek ( 2010, 01, 01 ) => 2010, 01, 03");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2010, 1, 2)), "LastDateInWeek ( 2010, 01, 02 ) => 2010, 01, 03");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2010, 1, 3)), "LastDateInWeek ( 2010, 01, 03 ) => 2010, 01, 03");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2010, 1, 4)), "LastDateInWeek ( 2010, 01, 04 ) => 2010, 01, 10");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2010, 1, 5)), "LastDateInWeek ( 2010, 01, 05 ) => 2010, 01, 10");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2010, 1, 6)), "LastDateInWeek ( 2010, 01, 06 ) => 2010, 01, 10");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2010, 1, 7)), "LastDateInWeek ( 2010, 01, 07 ) => 2010, 01, 10");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2010, 1, 8)), "LastDateInWeek ( 2010, 01, 08 ) => 2010, 01, 10");
      // 2 January 2011 is a Sunday and ends week 52 of 2010, so the December probes and 1 January
      // 2011 all map to it.
      start = new DateTime(2011, 1, 2);
      ende = new DateTime(2011, 1, 9);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2010, 12, 28)), "LastDateInWeek ( 2010, 12, 28 ) => 2011, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2010, 12, 29)), "LastDateInWeek ( 2010, 12, 29 ) => 2011, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2010, 12, 30)), "LastDateInWeek ( 2010, 12, 30 ) => 2011, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2010, 12, 31)), "LastDateInWeek ( 2010, 12, 31 ) => 2011, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2011, 1, 1)), "LastDateInWeek ( 2011, 01, 01 ) => 2011, 01, 02");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2011, 1, 2)), "LastDateInWeek ( 2011, 01, 02 ) => 2011, 01, 02");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2011, 1, 3)), "LastDateInWeek ( 2011, 01, 03 ) => 2011, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2011, 1, 4)), "LastDateInWeek ( 2011, 01, 04 ) => 2011, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2011, 1, 5)), "LastDateInWeek ( 2011, 01, 05 ) => 2011, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2011, 1, 6)), "LastDateInWeek ( 2011, 01, 06 ) => 2011, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2011, 1, 7)), "LastDateInWeek ( 2011, 01, 07 ) => 2011, 01, 09");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2011, 1, 8)), "LastDateInWeek ( 2011, 01, 08 ) => 2011, 01, 09");
      start = new DateTime(2012, 1, 1);
      ende = new DateTime(2012, 1, 8);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2011, 12, 28)), "LastDateInWeek ( 2011, 12, 28 ) => 2012, 01, 01");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2011, 12, 29)), "LastDateInWeek ( 2011, 12, 29 ) => 2012, 01, 01");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2011, 12, 30)), "LastDateInWeek ( 2011, 12, 30 ) => 2012, 01, 01");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2011, 12, 31)), "LastDateInWeek ( 2011, 12, 31 ) => 2012, 01, 01");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2012, 1, 1)), "LastDateInWeek ( 2012, 01, 01 ) => 2012, 01, 01");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2012, 1, 2)), "LastDateInWeek ( 2012, 01, 02 ) => 2012, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2012, 1, 3)), "LastDateInWeek ( 2012, 01, 03 ) => 2012, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2012, 1, 4)), "LastDateInWeek ( 2012, 01, 04 ) => 2012, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2012, 1, 5)), "LastDateInWeek ( 2012, 01, 05 ) => 2012, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2012, 1, 6)), "LastDateInWeek ( 2012, 01, 06 ) => 2012, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2012, 1, 7)), "LastDateInWeek ( 2012, 01, 07 ) => 2012, 01, 08");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2012, 1, 8)), "LastDateInWeek ( 2012, 01, 08 ) => 2012, 01, 08");
      // 31 December 2012 begins week 1 of 2013, whose last day is Sunday 6 January 2013; the three
      // December days before it map to Sunday 30 December.
      start = new DateTime(2012, 12, 30);
      ende = new DateTime(2013, 1, 6);
      crws = new DateTime(2013, 1, 13);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2012, 12, 28)), "LastDateInWeek ( 2012, 12, 28 ) => 2012, 12, 30");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2012, 12, 29)), "LastDateInWeek ( 2012, 12, 29 ) => 2012, 12, 30");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2012, 12, 30)), "LastDateInWeek ( 2012, 12, 30 ) => 2012, 12, 30");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2012, 12, 31)), "LastDateInWeek ( 2012, 12, 31 ) => 2013, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2013, 1, 1)), "LastDateInWeek ( 2013, 01, 01 ) => 2013, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2013, 1, 2)), "LastDateInWeek ( 2013, 01, 02 ) => 2013, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2013, 1, 3)), "LastDateInWeek ( 2013, 01, 03 ) => 2013, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2013, 1, 4)), "LastDateInWeek ( 2013, 01, 04 ) => 2013, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2013, 1, 5)), "LastDateInWeek ( 2013, 01, 05 ) => 2013, 01, 06");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2013, 1, 6)), "LastDateInWeek ( 2013, 01, 06 ) => 2013, 01, 06");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2013, 1, 7)), "LastDateInWeek ( 2013, 01, 07 ) => 2013, 01, 13");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2013, 1, 8)), "LastDateInWeek ( 2013, 01, 08 ) => 2013, 01, 13");
      // 28 and 29 December 2013 share Sunday the 29th as week end; from the 30th on, the week end
      // is Sunday 5 January 2014.
      start = new DateTime(2013, 12, 29);
      ende = new DateTime(2014, 1, 5);
      crws = new DateTime(2014, 1, 12);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2013, 12, 28)), "LastDateInWeek ( 2013, 12, 28 ) => 2013, 12, 29");
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2013, 12, 29)), "LastDateInWeek ( 2013, 12, 29 ) => 2013, 12, 29");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2013, 12, 30)), "LastDateInWeek ( 2013, 12, 30 ) => 2014, 01, 05");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2013, 12, 31)), "LastDateInWeek ( 2013, 12, 31 ) => 2014, 01, 05");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2014, 1, 1)), "LastDateInWeek ( 2014, 01, 01 ) => 2014, 01, 05");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2014, 1, 2)), "LastDateInWeek ( 2014, 01, 02 ) => 2014, 01, 05");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2014, 1, 3)), "LastDateInWeek ( 2014, 01, 03 ) => 2014, 01, 05");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2014, 1, 4)), "LastDateInWeek ( 2014, 01, 04 ) => 2014, 01, 05");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2014, 1, 5)), "LastDateInWeek ( 2014, 01, 05 ) => 2014, 01, 05");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2014, 1, 6)), "LastDateInWeek ( 2014, 01, 06 ) => 2014, 01, 12");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2014, 1, 7)), "LastDateInWeek ( 2014, 01, 07 ) => 2014, 01, 12");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2014, 1, 8)), "LastDateInWeek ( 2014, 01, 08 ) => 2014, 01, 12");
      // 28 December 2014 is a Sunday, so it maps to itself, and the next seven probe dates map to
      // 4 January 2015, the end of week 1.
      start = new DateTime(2014, 12, 28);
      ende = new DateTime(2015, 1, 4);
      crws = new DateTime(2015, 1, 11);
      Assert.AreEqual(start, RelativeDateParser.LastDateInWeek(new DateTime(2014, 12, 28)), "LastDateInWeek ( 2014, 12, 28 ) => 2014, 12, 28");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2014, 12, 29)), "LastDateInWeek ( 2014, 12, 29 ) => 2015, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2014, 12, 30)), "LastDateInWeek ( 2014, 12, 30 ) => 2015, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2014, 12, 31)), "LastDateInWeek ( 2014, 12, 31 ) => 2015, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2015, 1, 1)), "LastDateInWeek ( 2015, 01, 01 ) => 2015, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2015, 1, 2)), "LastDateInWeek ( 2015, 01, 02 ) => 2015, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2015, 1, 3)), "LastDateInWeek ( 2015, 01, 03 ) => 2015, 01, 04");
      Assert.AreEqual(ende, RelativeDateParser.LastDateInWeek(new DateTime(2015, 1, 4)), "LastDateInWeek ( 2015, 01, 04 ) => 2015, 01, 04");
      // From Monday 5 January 2015 the week end is Sunday 11 January, which closes the checks at
      // the start of week 2.
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2015, 1, 5)), "LastDateInWeek ( 2015, 01, 05 ) => 2015, 01, 11");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2015, 1, 6)), "LastDateInWeek ( 2015, 01, 06 ) => 2015, 01, 11");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2015, 1, 7)), "LastDateInWeek ( 2015, 01, 07 ) => 2015, 01, 11");
      Assert.AreEqual(crws, RelativeDateParser.LastDateInWeek(new DateTime(2015, 1, 8)), "LastDateInWeek ( 2015, 01, 08 ) => 2015, 01, 11");
      _TestWeek3 = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void TestMonth() {
      if (_TestMonth)
        return;
      // Runs the year-change week checks first, so running only this test still exercises them;
      // their flag makes the call return at once when they already passed on this instance.
      // TestWeek and TestWeek2 are not part of this chain.
      TestWeek3();
      DateTime start;
      DateTime ende;
      // Each month of 2007 is given with its first and last day; 2007 is not a leap year, so
      // February ends on the 28th.
      start = new DateTime(2007, 1, 1);
      ende = new DateTime(2007, 1, 31);
      TestMonth(1, start, ende);
      start = new DateTime(2007, 2, 1);
      ende = new DateTime(2007, 2, 28);
      TestMonth(2, start, ende);
      start = new DateTime(2007, 3, 1);
      ende = new DateTime(2007, 3, 31);
      TestMonth(3, start, ende);
      start = new DateTime(2007, 4, 1);
      ende = new DateTime(2007, 4, 30);
      TestMonth(4, start, ende);
      start = new DateTime(2007, 5, 1);
      ende = new DateTime(2007, 5, 31);
      TestMonth(5, start, ende);
      start = new DateTime(2007, 6, 1);
      ende = new DateTime(2007, 6, 30);
      TestMonth(6, start, ende);
      start = new DateTime(2007, 7, 1);
      ende = new DateTime(2007, 7, 31);
      TestMonth(7, start, ende);
      start = new DateTime(2007, 8, 1);
      ende = new DateTime(2007, 8, 31);
      TestMonth(8, start, ende);
      start = new DateTime(2007, 9, 1);
      ende = new DateTime(2007, 9, 30);
      TestMonth(9, start, ende);
      start = new DateTime(2007, 10, 1);
      ende = new DateTime(2007, 10, 31);
      TestMonth(10, start, ende);
      start = new DateTime(2007, 11, 1);
      ende = new DateTime(2007, 11, 30);
      TestMonth(11, start, ende);
      start = new DateTime(2007, 12, 1);
      ende = new DateTime(2007, 12, 31);
      TestMonth(12, start, ende);
      // February of the leap years 2004 and 2008 has 29 days, so the helper's walk reaches the
      // 29th and the day-after probe is 1 March.
      start = new DateTime(2004, 2, 1);
      ende = new DateTime(2004, 2, 29);
      TestMonth(2, start, ende);
      start = new DateTime(2008, 2, 1);
      ende = new DateTime(2008, 2, 29);
      TestMonth(2, start, ende);
      _TestMonth = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    private void TestMonth(int month, DateTime start, DateTime ende) {
      // Label for failure messages, for example "[M2: 01.02.2004 - 29.02.2004]".
      string s = "[M" + month.ToString() + ": " + start.ToShortDateString() + " - " + ende.ToShortDateString() + "]";
      string f = "GetMonth " + s;
      // GetMonth must give the month number for both the 1st and the last day; only the number is
      // compared, so these lines cannot tell one year from another.
      Assert.AreEqual(month, RelativeDateParser.GetMonth(start), f);
      Assert.AreEqual(month, RelativeDateParser.GetMonth(ende), f);
      string f1 = "FirstDateInMonth " + s;
      // Both ends must map to the 1st of the month, which for a 31-day month means a date 30 days
      // later still maps back to it.
      Assert.AreEqual(start, RelativeDateParser.FirstDateInMonth(start), f1);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInMonth(ende), f1);
      string f2 = "LastDateInMonth " + s;
      Assert.AreEqual(ende, RelativeDateParser.LastDateInMonth(start), f2);
      Assert.AreEqual(ende, RelativeDateParser.LastDateInMonth(ende), f2);
      DateTime tmp = start;
      // Visits each day after the 1st up to and including the last day; the 1st itself was covered
      // above.
      while (tmp < ende) {
        tmp = tmp.AddDays(1);
        Assert.AreEqual(month, RelativeDateParser.GetMonth(tmp), f);
        Assert.AreEqual(start, RelativeDateParser.FirstDateInMonth(tmp), f1);
        Assert.AreEqual(ende, RelativeDateParser.LastDateInMonth(tmp), f2);
      }
      // The day before the 1st and the day after the last day lie in the neighbouring months, so
      // every result must differ. For January 2007 the day before is 31 December 2006, with month
      // 12, first date 1 December and last date 31 December.
      DateTime tmp1 = start.AddDays(-1);
      DateTime tmp2 = ende.AddDays(1);
      Assert.AreNotEqual(month, RelativeDateParser.GetMonth(tmp1), f);
      Assert.AreNotEqual(month, RelativeDateParser.GetMonth(tmp2), f);
      Assert.AreNotEqual(start, RelativeDateParser.FirstDateInMonth(tmp1), f1);
      Assert.AreNotEqual(start, RelativeDateParser.FirstDateInMonth(tmp2), f1);
      Assert.AreNotEqual(ende, RelativeDateParser.LastDateInMonth(tmp1), f2);
      Assert.AreNotEqual(ende, RelativeDateParser.LastDateInMonth(tmp2), f2);
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void TestQuarter() {
      if (_TestQuarter)
        return;
      // Runs the month checks first, which in turn run the year-change week checks.
      TestMonth();
      DateTime start;
      DateTime ende;
      // Quarters are three calendar months starting in January, April, July and October; Q4 ends
      // on 31 December, so its day-after probe falls in the next year and in Q1.
      start = new DateTime(2007, 1, 1);
      ende = new DateTime(2007, 3, 31);
      TestQuarter(1, start, ende);
      start = new DateTime(2007, 4, 1);
      ende = new DateTime(2007, 6, 30);
      TestQuarter(2, start, ende);
      start = new DateTime(2007, 7, 1);
      ende = new DateTime(2007, 9, 30);
      TestQuarter(3, start, ende);
      start = new DateTime(2007, 10, 1);
      ende = new DateTime(2007, 12, 31);
      TestQuarter(4, start, ende);
      // Q1 of 2004 and 2008 contains 29 February, so the walk there spans 91 days instead of the
      // 90 of Q1 2007.
      start = new DateTime(2004, 1, 1);
      ende = new DateTime(2004, 3, 31);
      TestQuarter(1, start, ende);
      start = new DateTime(2008, 1, 1);
      ende = new DateTime(2008, 3, 31);
      TestQuarter(1, start, ende);
      _TestQuarter = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    private void TestQuarter(int quarter, DateTime start, DateTime ende) {
      // Label as in the month helper, for example "[Q1: 01.01.2007 - 31.03.2007]".
      string s = "[Q" + quarter.ToString() + ": " + start.ToShortDateString() + " - " + ende.ToShortDateString() + "]";
      string f = "GetQuarter " + s;
      // GetQuarter must give the same number across all three months of a quarter, and the probes
      // at the end of this helper require a different number on the first day of the next quarter.
      Assert.AreEqual(quarter, RelativeDateParser.GetQuarter(start), f);
      Assert.AreEqual(quarter, RelativeDateParser.GetQuarter(ende), f);
      string f1 = "FirstDateInQuarter " + s;
      // FirstDateInQuarter and LastDateInQuarter are checked at both ends and for every day in
      // between, so the result may not depend on which month of the quarter, or which day of that
      // month, a date is in.
      Assert.AreEqual(start, RelativeDateParser.FirstDateInQuarter(start), f1);
      Assert.AreEqual(start, RelativeDateParser.FirstDateInQuarter(ende), f1);
      string f2 = "LastDateInQuarter " + s;
      Assert.AreEqual(ende, RelativeDateParser.LastDateInQuarter(start), f2);
      Assert.AreEqual(ende, RelativeDateParser.LastDateInQuarter(ende), f2);
      DateTime tmp = start;
      while (tmp < ende) {
        tmp = tmp.AddDays(1);
        Assert.AreEqual(quarter, RelativeDateParser.GetQuarter(tmp), f);
        Assert.AreEqual(start, RelativeDateParser.FirstDateInQuarter(tmp), f1);
        Assert.AreEqual(ende, RelativeDateParser.LastDateInQuarter(tmp), f2);
      }
      // For Q1 the day before is 31 December of the previous year, which is in Q4; only a
      // different number is required, not a specific one.
      DateTime tmp1 = start.AddDays(-1);
      DateTime tmp2 = ende.AddDays(1);
      Assert.AreNotEqual(quarter, RelativeDateParser.GetQuarter(tmp1), f);
      Assert.AreNotEqual(quarter, RelativeDateParser.GetQuarter(tmp2), f);
      Assert.AreNotEqual(start, RelativeDateParser.FirstDateInQuarter(tmp1), f1);
      Assert.AreNotEqual(start, RelativeDateParser.FirstDateInQuarter(tmp2), f1);
      Assert.AreNotEqual(ende, RelativeDateParser.LastDateInQuarter(tmp1), f2);
      Assert.AreNotEqual(ende, RelativeDateParser.LastDateInQuarter(tmp2), f2);
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void TestYear() {
      if (_TestYear)
        return;
      // Runs the quarter checks first, so a call to TestYear also covers months and the
      // year-change week numbers.
      TestQuarter();
      DateTime start;
      DateTime ende;
      // Covers 1990 to 2098, 109 years; the bound is exclusive, so 2099 is not checked. The range
      // includes 2000, a leap year because it is divisible by 400, and the helper walks each year
      // day by day, about 39,800 dates in all.
      for (int i = 1990; i < 2099; i++) {
        start = new DateTime(i, 1, 1);
        ende = new DateTime(i, 12, 31);
        TestYear(i, start, ende);
      }
      _TestYear = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    private void TestYear(int year, DateTime start, DateTime ende) {
      // The two labels give two passes whose assertions are the same; the label changes only the
      // failure message text. Each pass walks the whole year, so one year costs about 730 days of
      // three calls each.
      ArrayList key = new ArrayList();
      key.Add("Y");
      key.Add("J");
      foreach (string y in key) {
        string s = "[" + y + year.ToString() + ": " + start.ToShortDateString() + " - " + ende.ToShortDateString() + "]";
        string f = "GetYear " + s;
        // GetYear is compared with the int year for both 1 January and 31 December.
        Assert.AreEqual(year, RelativeDateParser.GetYear(start), f);
        Assert.AreEqual(year, RelativeDateParser.GetYear(ende), f);
        string f1 = "FirstDateInYear " + s;
        Assert.AreEqual(start, RelativeDateParser.FirstDateInYear(start), f1);
        Assert.AreEqual(start, RelativeDateParser.FirstDateInYear(ende), f1);
        string f2 = "LastDateInYear " + s;
        Assert.AreEqual(ende, RelativeDateParser.LastDateInYear(start), f2);
        Assert.AreEqual(ende, RelativeDateParser.LastDateInYear(ende), f2);
        DateTime tmp = start;
        // Walks every day of the year after 1 January, including 29 February in leap years such as
        // 2000; FirstDateInYear must give 1 January and LastDateInYear 31 December for each of
        // them.
        while (tmp < ende) {
          tmp = tmp.AddDays(1);
          Assert.AreEqual(year, RelativeDateParser.GetYear(tmp), f);
          Assert.AreEqual(start, RelativeDateParser.FirstDateInYear(tmp), f1);
          Assert.AreEqual(ende, RelativeDateParser.LastDateInYear(tmp), f2);
        }
        // 31 December of the previous year and 1 January of the next must give another year number
        // and other first and last dates; for 1990 this queries 31 December 1989.
        DateTime tmp1 = start.AddDays(-1);
        DateTime tmp2 = ende.AddDays(1);
        Assert.AreNotEqual(year, RelativeDateParser.GetYear(tmp1), f);
        Assert.AreNotEqual(year, RelativeDateParser.GetYear(tmp2), f);
        Assert.AreNotEqual(start, RelativeDateParser.FirstDateInYear(tmp1), f1);
        Assert.AreNotEqual(start, RelativeDateParser.FirstDateInYear(tmp2), f1);
        Assert.AreNotEqual(ende, RelativeDateParser.LastDateInYear(tmp1), f2);
        Assert.AreNotEqual(ende, RelativeDateParser.LastDateInYear(tmp2), f2);
      }
    }
    
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void ParseEasy() {
      if (_ParseEasy)
        return;
      // Runs the whole period chain first, from the year-change week numbers through years, before
      // any Parse checks.
      TestYear();
      // Today is read once and every expectation below is derived from it; DateTime.Today has a
      // time of midnight, so Parse must return a date with no time part to compare equal.
      DateTime d = DateTime.Today;
      // h, t and d all hold today, because H, T and D are each expected to parse to today with no
      // offset.
      DateTime h = d;
      DateTime t = d;
      DateTime w = d;
      // Steps back one day at a time until a Monday: on a Monday no step is taken and on a Sunday
      // six, so w is the Monday of the current Monday-first week, the same week start the week
      // tests use.
      while (w.DayOfWeek != DayOfWeek.Monday)
        w = w.AddDays(-1);
      // m is the 1st of the current month.
      DateTime m = new DateTime(d.Year, d.Month, 1);
      DateTime q = d;
      // Picks the first month of the current quarter: months 1 to 3 give 1, 4 to 6 give 4, 7 to 9
      // give 7 and 10 to 12 give 10. For month 8, for example, the first two tests fail and the
      // third yields the 1st of month 7.
      if (q.Month < 4) q = new DateTime(q.Year,  1, 1);
      else
      if (q.Month < 7) q = new DateTime(q.Year,  4, 1);
      else
      if (q.Month < 10) q = new DateTime(q.Year,  7, 1);
      else q = new DateTime(q.Year, 10, 1);
      // y is 1 January of the current year; both J and Y are expected to parse to it.
      DateTime y = new DateTime(d.Year, 1, 1);
      
      // A single letter with no sign or number names the start of a period containing today: H, T
      // and D give today, W the Monday of this week, M the 1st of this month, Q the first day of
      // this quarter, and J or Y the first day of this year.
      Assert.AreEqual(h, RelativeDateParser.Parse("H"), "Parse 'H'");
      Assert.AreEqual(h, RelativeDateParser.Parse("T"), "Parse 'T'");
      Assert.AreEqual(t, RelativeDateParser.Parse("D"), "Parse 'D'");
      Assert.AreEqual(w, RelativeDateParser.Parse("W"), "Parse 'W'");
      Assert.AreEqual(m, RelativeDateParser.Parse("M"), "Parse 'M'");
      Assert.AreEqual(q, RelativeDateParser.Parse("Q"), "Parse 'Q'");
      Assert.AreEqual(y, RelativeDateParser.Parse("J"), "Parse 'J'");
      Assert.AreEqual(y, RelativeDateParser.Parse("Y"), "Parse 'Y'");

      _ParseEasy = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void ParseNotExisting() {
      // Stands alone at the start of the Parse chain and needs no date state, so it does not call
      // any period test.
      if (_ParseNotExisting)
        return;

      // DateTime.MinValue is the result these tests expect for input Parse does not accept, so
      // callers are expected to compare against it rather than rely on an exception.
      DateTime d = DateTime.MinValue;
           
      // The letters tested are all uppercase letters other than D, H, J, M, Q, T, W and Y, the
      // eight the other tests use as anchors or units; none may be accepted on its own.
      Assert.AreEqual(d, RelativeDateParser.Parse("A"), "Parse 'A'");
      Assert.AreEqual(d, RelativeDateParser.Parse("B"), "Parse 'B'");
      Assert.AreEqual(d, RelativeDateParser.Parse("C"), "Parse 'C'");
      Assert.AreEqual(d, RelativeDateParser.Parse("E"), "Parse 'E'");
      Assert.AreEqual(d, RelativeDateParser.Parse("F"), "Parse 'F'");
      Assert.AreEqual(d, RelativeDateParser.Parse("G"), "Parse 'G'");
      Assert.AreEqual(d, RelativeDateParser.Parse("I"), "Parse 'I'");
      Assert.AreEqual(d, RelativeDateParser.Parse("K"), "Parse 'K'");
      Assert.AreEqual(d, RelativeDateParser.Parse("L"), "Parse 'L'");
      Assert.AreEqual(d, RelativeDateParser.Parse("N"), "Parse 'N'");
      Assert.AreEqual(d, RelativeDateParser.Parse("O"), "Parse 'O'");
      Assert.AreEqual(d, RelativeDateParser.Parse("P"), "Parse 'P'");
      Assert.AreEqual(d, RelativeDateParser.Parse("R"), "Parse 'R'");
      Assert.AreEqual(d, RelativeDateParser.Parse("S"), "Parse 'S'");
      Assert.AreEqual(d, RelativeDateParser.Parse("U"), "Parse 'U'");
      Assert.AreEqual(d, RelativeDateParser.Parse("V"), "Parse 'V'");
      Assert.AreEqual(d, RelativeDateParser.Parse("X"), "Parse 'X'");
      Assert.AreEqual(d, RelativeDateParser.Parse("Z"), "Parse 'Z'");
      // A bare digit with no sign is also expected to give MinValue, while ParseWith1Group expects
      // "+3" and "-2" to count days; these tests accept a lone number only when it carries a sign.
      Assert.AreEqual(d, RelativeDateParser.Parse("0"), "Parse '0'");
      Assert.AreEqual(d, RelativeDateParser.Parse("1"), "Parse '1'");
      Assert.AreEqual(d, RelativeDateParser.Parse("2"), "Parse '2'");
      Assert.AreEqual(d, RelativeDateParser.Parse("3"), "Parse '3'");
      Assert.AreEqual(d, RelativeDateParser.Parse("4"), "Parse '4'");
      Assert.AreEqual(d, RelativeDateParser.Parse("5"), "Parse '5'");
      Assert.AreEqual(d, RelativeDateParser.Parse("6"), "Parse '6'");
      Assert.AreEqual(d, RelativeDateParser.Parse("7"), "Parse '7'");
      Assert.AreEqual(d, RelativeDateParser.Parse("8"), "Parse '8'");
      Assert.AreEqual(d, RelativeDateParser.Parse("9"), "Parse '9'");

      _ParseNotExisting = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void ParseWith1Group() {
      if (_ParseWith1Group)
        return;
      // Runs ParseNotExisting first, so rejected input is confirmed before offsets are checked.
      ParseNotExisting();
      DateTime d = DateTime.Today;
      // A group here is an optional sign, an optional count and a unit letter, applied to the
      // anchor. D counts days; without a sign the count is added and a minus subtracts it. The
      // six-digit count must be read as one number, not digit by digit.
      Assert.AreEqual(d.AddDays( 150681), RelativeDateParser.Parse("T150681D"),  "Parse 'T150681D'");
      Assert.AreEqual(d.AddDays( 150681), RelativeDateParser.Parse("T+150681D"), "Parse 'T+150681D'");
      Assert.AreEqual(d.AddDays(-150681), RelativeDateParser.Parse("T-150681D"), "Parse 'T-150681D'");
      // With no number the count is 1, so W alone is one week, seven days, and "T-W" goes back
      // seven days.
      Assert.AreEqual(d.AddDays(   7   ), RelativeDateParser.Parse("TW"),  "Parse 'TW'");
      Assert.AreEqual(d.AddDays(   7   ), RelativeDateParser.Parse("T+W"), "Parse 'T+W'");
      Assert.AreEqual(d.AddDays(  -7   ), RelativeDateParser.Parse("T-W"), "Parse 'T-W'");
      // M moves by calendar months as AddMonths does, not by a fixed number of days; on a day the
      // target month lacks, such as the 31st, AddMonths gives that month's last day instead.
      Assert.AreEqual(d.AddMonths(  4  ), RelativeDateParser.Parse("T4M"), "Parse 'T4M'");
      Assert.AreEqual(d.AddMonths(  4  ), RelativeDateParser.Parse("T+4M"), "Parse 'T+4M'");
      Assert.AreEqual(d.AddMonths( -4  ), RelativeDateParser.Parse("T-4M"), "Parse 'T-4M'");
      // Q counts three months: "TQ" equals AddMonths(3), and "T-12Q" a few lines below equals
      // AddMonths(-36).
      Assert.AreEqual(d.AddMonths(  3  ), RelativeDateParser.Parse("TQ"),  "Parse 'TQ'");
      Assert.AreEqual(d.AddMonths(  3  ), RelativeDateParser.Parse("T+Q"), "Parse 'T+Q'");
      Assert.AreEqual(d.AddMonths( -3  ), RelativeDateParser.Parse("T-Q"), "Parse 'T-Q'");
      Assert.AreEqual(d.AddMonths(-36  ), RelativeDateParser.Parse("T-12Q"), "Parse 'T-12Q'");
      // Y counts years as AddYears does; from 29 February, AddYears lands on 28 February in a
      // non-leap target year.
      Assert.AreEqual(d.AddYears(  5   ), RelativeDateParser.Parse("T5Y"), "Parse 'T5Y'");
      Assert.AreEqual(d.AddYears(  5   ), RelativeDateParser.Parse("T+5Y"), "Parse 'T+5Y'");
      Assert.AreEqual(d.AddYears( -5   ), RelativeDateParser.Parse("T-5Y"), "Parse 'T-5Y'");
      // H anchors on today just like T, and J counts years just like Y.
      Assert.AreEqual(d.AddYears(  2   ), RelativeDateParser.Parse("H2J"), "Parse 'H2J'");
      Assert.AreEqual(d.AddYears(  2   ), RelativeDateParser.Parse("H+2J"), "Parse 'H+2J'");
      Assert.AreEqual(d.AddYears( -2   ), RelativeDateParser.Parse("H-2J"), "Parse 'H-2J'");
      // A sign and a number without a unit counts days from today.
      Assert.AreEqual(d.AddDays(  3   ), RelativeDateParser.Parse("+3"), "Parse '+3'");
      Assert.AreEqual(d.AddDays( -2   ), RelativeDateParser.Parse("-2"), "Parse '-2'");
      _ParseWith1Group = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void ParseWith2Groups() {
      if (_ParseWith2Groups)
        return;
      // Runs the one-group cases and the rejected inputs first.
      ParseWith1Group();
      DateTime d = DateTime.Today;
      // Groups accumulate: "TDD" adds one day twice, two days in all. A sign belongs only to the
      // group that follows it, so in "TD+D" the plus marks only the second group.
      Assert.AreEqual(d.AddDays( 2), RelativeDateParser.Parse("TDD"),  "Parse 'TDD'");
      Assert.AreEqual(d.AddDays( 2), RelativeDateParser.Parse("T+DD"), "Parse 'T+DD'");
      Assert.AreEqual(d.AddDays( 2), RelativeDateParser.Parse("TD+D"), "Parse 'TD+D'");
      Assert.AreEqual(d.AddDays(-2), RelativeDateParser.Parse("T-D-D"), "Parse 'T-D-D'");
      // A minus applies to one group only: "T-DD" is minus one day and then plus one day, so the
      // result is today. "TD-D", "T+D-D" and "T-D+D" each net to zero in the same way.
      Assert.AreEqual(d            , RelativeDateParser.Parse("T-DD"), "Parse 'T-DD'");
      Assert.AreEqual(d            , RelativeDateParser.Parse("TD-D"), "Parse 'TD-D'");
      Assert.AreEqual(d            , RelativeDateParser.Parse("T+D-D"), "Parse 'T+D-D'");
      Assert.AreEqual(d            , RelativeDateParser.Parse("T-D+D"), "Parse 'T-D+D'");
      // Each group carries its own sign: "T+2W-1D" is plus 14 days and then minus 1 day, 13 days
      // in all.
      Assert.AreEqual(d.AddDays( 14).AddDays( -1), RelativeDateParser.Parse("T+2W-1D"), "Parse 'T+2W-1D'");
      Assert.AreEqual(d.AddDays(-14).AddDays(  1), RelativeDateParser.Parse("T-2W+1D"), "Parse 'T-2W+1D'");
      // The expectation applies the month group before the week group, in string order; "T-16M3W"
      // subtracts 16 months and then adds 21 days, since the second group has no sign and so
      // counts as positive.
      Assert.AreEqual(d.AddMonths( 16).AddDays(21), RelativeDateParser.Parse("T16M3W"), "Parse 'T16M3W'");
      Assert.AreEqual(d.AddMonths( 16).AddDays(21), RelativeDateParser.Parse("T+16M3W"), "Parse 'T+16M3W'");
      Assert.AreEqual(d.AddMonths(-16).AddDays(21), RelativeDateParser.Parse("T-16M3W"), "Parse 'T-16M3W'");
      Assert.AreEqual(d.AddMonths(-16).AddDays(-21), RelativeDateParser.Parse("T-16M-3W"), "Parse 'T-16M-3W'");
      Assert.AreEqual(d.AddMonths( 16).AddDays(-21), RelativeDateParser.Parse("T16M-3W"), "Parse 'T16M-3W'");
      // The expectation is two AddMonths calls, six then two, not one call with eight. They can
      // differ because AddMonths clamps the day: from the 31st of month 8, six months give the
      // 28th or 29th of month 2 and two more keep that day in month 4, while eight at once give
      // the 30th of month 4. The expectation matches applying each group in turn.
      Assert.AreEqual(d.AddMonths( 6).AddMonths( 2), RelativeDateParser.Parse("H2Q2M"), "Parse 'H2Q2M'");
      Assert.AreEqual(d.AddMonths( 6).AddMonths( 2), RelativeDateParser.Parse("H+2Q2M"), "Parse 'H+2Q2M'");
      Assert.AreEqual(d.AddMonths(-6).AddMonths( 2), RelativeDateParser.Parse("H-2Q2M"), "Parse 'H-2Q2M'");
      Assert.AreEqual(d.AddMonths(-6).AddMonths(-2), RelativeDateParser.Parse("H-2Q-2M"), "Parse 'H-2Q-2M'");
      Assert.AreEqual(d.AddMonths( 6).AddMonths(-2), RelativeDateParser.Parse("H2Q-2M"), "Parse 'H2Q-2M'");
      // Without an anchor letter the offsets count from today, the same as with H or T in front.
      Assert.AreEqual(d.AddMonths(-6).AddMonths(-2), RelativeDateParser.Parse("-2Q-2M"), "Parse '-2Q-2M'");
      Assert.AreEqual(d.AddMonths( 6).AddMonths(-2), RelativeDateParser.Parse("+2Q-2M"), "Parse '+2Q-2M'");
      // A repeated unit adds up: "TYY" is two years, and "HJJ" further down gives the same with
      // the other letters.
      Assert.AreEqual(d.AddYears( 2), RelativeDateParser.Parse("TYY"), "Parse 'TYY'");
      // Years are applied before days, in string order: plus 5 years, then minus 3 days.
      Assert.AreEqual(d.AddYears( 5).AddDays(-3), RelativeDateParser.Parse("T+5Y-3D"), "Parse 'T+5Y-3T'");
      Assert.AreEqual(d.AddYears(-5).AddDays( 3), RelativeDateParser.Parse("T-5Y3D"), "Parse 'T-5Y3T'");
      // Letters are matched without regard to case: "t-5y3d" must equal "T-5Y3D", and lowercase h,
      // j and t are checked further down.
      Assert.AreEqual(d.AddYears(-5).AddDays( 3), RelativeDateParser.Parse("t-5y3d"), "Parse 't-5y3d'");
      Assert.AreEqual(d.AddYears(-5).AddDays( 3), RelativeDateParser.Parse("-5y3D"), "Parse '-5y3D'");
      Assert.AreEqual(d.AddYears( 2), RelativeDateParser.Parse("HJJ"), "Parse 'HJJ'");
      // T also serves as a day unit when it ends a group, as in "-3T", while at the start of the
      // string it is the anchor for today.
      Assert.AreEqual(d.AddYears( 5).AddDays(-3), RelativeDateParser.Parse("H+5J-3T"), "Parse 'H+5J-3T'");
      Assert.AreEqual(d.AddYears(-5).AddDays( 3), RelativeDateParser.Parse("H-5j3T"), "Parse 'H-5j3T'");
      Assert.AreEqual(d.AddYears(-5).AddDays( 3), RelativeDateParser.Parse("h-5j3t"), "Parse 'h-5j3t'");
      Assert.AreEqual(d.AddYears(-5).AddDays( 3), RelativeDateParser.Parse("-5j3T"), "Parse '-5j3T'");
      _ParseWith2Groups = true;
    }
    /// <summary>
    /// Test.
    /// </summary>
    [Test] public void ParseWithXGroups() {
      if (_ParseWithXGroups)
        return;
      // Runs the whole Parse chain before the long inputs.
      ParseWith2Groups();
      DateTime d = DateTime.Today;
      DateTime z;
      // The expectation for "TYQMWD" is built one unit at a time in string order: one year, three
      // months for Q, one month, seven days for W, then one day for D.
      z = d.AddYears(1);
      z = z.AddMonths(3);
      z = z.AddMonths(1);
      z = z.AddDays(7);
      Assert.AreEqual(z.AddDays(1), RelativeDateParser.Parse("TYQMWD"), "Parse 'TYQMWD'");
      // For "T+5Y-6Q+2M-7W+10D": plus 5 years, minus 18 months for 6 quarters of 3, plus 2 months,
      // minus 49 days for 7 weeks, then plus 10 days; mixing signs across all five units checks
      // that each sign stays with its own group.
      z = d.AddYears( 5);
      z = z.AddMonths(-18);
      z = z.AddMonths(2);
      z = z.AddDays(-7*7);
      Assert.AreEqual(z.AddDays(10), RelativeDateParser.Parse("T+5Y-6Q+2M-7W+10D"), "Parse 'T+5Y-6Q+2M-7W+10D'");
      z = d.AddYears(5);
      z = z.AddMonths(-18);
      z = z.AddMonths(2);
      z = z.AddDays(-7*7);
      // The same five groups with no anchor letter must give the same date as with T in front.
      Assert.AreEqual(z.AddDays(10), RelativeDateParser.Parse("+5Y-6Q+2M-7W+10D"), "Parse '+5Y-6Q+2M-7W+10D'");
      z = d.AddYears(1);
      z = z.AddMonths(3);
      z = z.AddMonths(1);
      z = z.AddDays(7);
      // The forms using H, J and T, together with Q, M and W, must give exactly the dates of the
      // T, Y and D forms above.
      Assert.AreEqual(z.AddDays(1), RelativeDateParser.Parse("HJQMWT"), "Parse 'HJQMWT'");
      z = d.AddYears( 5);
      z = z.AddMonths(-18);
      z = z.AddMonths(2);
      z = z.AddDays(-7*7);
      Assert.AreEqual(z.AddDays(10), RelativeDateParser.Parse("H+5J-6Q+2M-7W+10T"), "Parse 'H+5J-6Q+2M-7W+10T'");
      z = d.AddYears(5);
      z = z.AddMonths(-18);
      z = z.AddMonths(2);
      z = z.AddDays(-7*7);
      Assert.AreEqual(z.AddDays(10), RelativeDateParser.Parse("+5J-6Q+2M-7W+10T"), "Parse '+5J-6Q+2M-7W+10T'");
      _ParseWithXGroups = true;
    }

    /// <summary>
    /// One flag per public test. Each is set only after its test's last assertion, and each test
    /// checks its own flag first, so a test that already passed is not repeated when a chain calls
    /// it again. The fields keep this state between tests only when the runner reuses one fixture
    /// instance, as NUnit does by default.
    /// </summary>
    private bool _TestWeek   = false;
    private bool _TestWeek2  = false;
    /// <summary>
    /// Checked when TestMonth calls TestWeek3 at its start.
    /// </summary>
    private bool _TestWeek3  = false;
    private bool _TestMonth  = false;
    private bool _TestQuarter = false;
    private bool _TestYear   = false;
    /// <summary>
    /// Set by ParseEasy only; no other test calls ParseEasy, so the flag matters only if it is run
    /// twice on one instance.
    /// </summary>
    private bool _ParseEasy = false;
    /// <summary>
    /// Checked when ParseWith1Group calls ParseNotExisting at its start.
    /// </summary>
    private bool _ParseNotExisting = false;
    private bool _ParseWith1Group  = false;
    private bool _ParseWith2Groups = false;
    /// <summary>
    /// End of the Parse chain; no test calls ParseWithXGroups, so its flag matters only if the
    /// runner calls it twice on one instance.
    /// </summary>
    private bool _ParseWithXGroups = false;    
  }
}
