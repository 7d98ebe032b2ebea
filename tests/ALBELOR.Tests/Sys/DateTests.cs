using System.Globalization;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class DateTests
    {
        /// <summary>
        /// Loose date entries parsed with the patterns of a culture's day/month/year order,
        /// ISO texts with and without their zone, and (on .NET) conversions between time zones.
        /// </summary>
        [Test]
        public void DatesAreParsedAndConverted()
        {
            var de = new CultureInfo("de-DE");
            var us = new CultureInfo("en-US");
            var april3 = new DateTime(2024, 4, 3);
            Assert.AreEqual(april3, DateTime.ParseExact("3.4.24", DateTimeParsePatterns.ShortDates[de], de, DateTimeStyles.None));
            Assert.AreEqual(april3, DateTime.ParseExact("4-3-2024", DateTimeParsePatterns.ShortDates[us], us, DateTimeStyles.None));
            Assert.AreEqual(april3, DateTime.ParseExact("20240403", DateTimeParsePatterns.PatternsForShortDateFormat["yyyy-MM-dd"], CultureInfo.InvariantCulture, DateTimeStyles.None));

            const string text = "2008-10-31T15:07:38.6875000-10:00";
            Assert.AreEqual(new DateTime(2008, 11, 1, 1, 7, 38, 687, DateTimeKind.Utc).AddTicks(5000), ZonedDateTime.Parse(text).ToUniversalTime());
            Assert.AreEqual(new DateTime(2008, 10, 31, 15, 7, 38, 687).AddTicks(5000), ZonedDateTime.ParseLocalPart(text));
#if NET
            var berlin = Time.FindTimeZone(Time.Zone.EuropeBerlin);
            var newYork = Time.FindTimeZoneByIdOrName("americanewyork");
            var noonUtc = new DateTimeOffset(2024, 7, 1, 12, 0, 0, TimeSpan.Zero);
            Assert.AreEqual(TimeSpan.FromHours(2), Time.ToTimeZone(noonUtc, berlin).Offset);
            Assert.AreEqual(TimeSpan.FromHours(-7), Time.ToTimeZone(noonUtc, Time.FindTimeZone(Time.Zone.AmericaPhoenix)).Offset);
            Assert.AreEqual(new LocalDateTime(new DateOnly(2024, 7, 1), new TimeOnly(8, 0)), Time.ToTimeZoneLocal(noonUtc, newYork));
            Assert.AreEqual(new DateTimeOffset(2024, 1, 1, 9, 0, 0, TimeSpan.FromHours(1)), Time.ToOffset(new LocalDateTime(new DateOnly(2024, 1, 1), new TimeOnly(9, 0)), berlin));
            Assert.IsFalse(Time.TryToOffset(new DateOnly(2024, 3, 31), new TimeOnly(2, 30), out _, berlin));
#endif
        }
    }
}
