using System;
using ALBELOR.UI.Validator;
using NUnit.Framework;

namespace ALBELOR.Tests.UI.WebUI
{
    [TestFixture]
    public class DateTimeValidatorTests
    {
        [Test]
        public void ValidatesAndNormalizesDates()
        {
            // Day and month are zero-padded, and a two-digit year 24 becomes 2024.
            var text = "1.2.24";
            Assert.AreEqual("ok", DateTimeValidator.Validate(ref text).ResultName);
            Assert.AreEqual("01.02.2024", text);

            // Commas are turned into dots even when the date is invalid, as 31 February is.
            text = "31,02,2024";
            Assert.AreEqual("error", DateTimeValidator.Validate(ref text).ResultName);
            Assert.AreEqual("31.02.2024", text);

            // Six digits read as ddMMyy, and 99 becomes 1999.
            Assert.AreEqual(new DateTime(1999, 12, 24), DateTimeValidator.GetDateTime("241299"));
            // Text that is no date gives DateTime.MinValue.
            Assert.AreEqual(DateTime.MinValue, DateTimeValidator.GetDateTime("no date"));
        }
    }
}
