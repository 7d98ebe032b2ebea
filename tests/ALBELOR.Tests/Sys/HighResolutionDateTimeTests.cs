using System;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class HighResolutionDateTimeTests
    {
        [Test]
        public void WithoutThePreciseWindowsClockUtcNowFallsBackToTheSystemClock()
        {
            var before = DateTime.UtcNow;
            var now = HighResolutionDateTime.UtcNow;

            // This holds only where the precise clock is missing, so the test expects the system
            // clock.
            Assert.IsFalse(HighResolutionDateTime.IsAvailable);
            Assert.AreEqual(DateTimeKind.Utc, now.Kind);
            // The value must lie between two system readings taken around it.
            Assert.That(now, Is.InRange(before, DateTime.UtcNow));
        }
    }
}
