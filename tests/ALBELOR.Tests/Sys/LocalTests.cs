using System.Globalization;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class LocalTests
    {
        /// <summary>
        /// Culture is per thread, so each test's changes are undone in TearDown before later tests
        /// on the same thread.
        /// </summary>
        CultureInfo savedCulture, savedUICulture;

        [SetUp]
        public void Save()
        {
            savedCulture = Thread.CurrentThread.CurrentCulture;
            savedUICulture = Thread.CurrentThread.CurrentUICulture;
        }

        [TearDown]
        public void Restore()
        {
            Thread.CurrentThread.CurrentCulture = savedCulture;
            Thread.CurrentThread.CurrentUICulture = savedUICulture;
        }

        /// <summary>
        /// Texts follow the thread's UI culture; a language without text, or a culture of an
        /// unlisted language, falls back to the default language.
        /// </summary>
        [Test]
        public void TextsFollowTheCurrentLanguage()
        {
            var yes = InternationalString.T(en: "Yes", de: "Ja");
            var localizable = LocalizableString.T(en: "Yes", de: "Ja").SetValue(Languages.French, "Oui");

            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");
            // Only the language part of the culture counts, so "de-AT" gives German.
            Assert.AreEqual(Languages.German, Local.CurrentLanguage);
            Assert.AreEqual("Ja", (string)yes);
            Assert.AreEqual("Ja!", yes.AppendText("!").ToString());

            // Setting the language also sets the thread's UI culture, to "fr-FR" for French.
            Local.CurrentLanguage = Languages.French;
            Assert.AreEqual("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
            // There is no French text here, so the default-language text is returned.
            Assert.AreEqual("Yes", (string)yes);
            Assert.AreEqual("Oui", (string)localizable);

            // Swedish is not a listed language, so the default language is used.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");
            Assert.AreEqual(Local.DefaultLanguage, Local.CurrentLanguage);
            Assert.AreEqual("Yes", (string)localizable);
        }
    }
}
