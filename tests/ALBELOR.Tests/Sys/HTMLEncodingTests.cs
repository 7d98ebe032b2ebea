using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    /// <summary>
    /// Round trips text through the named and the numeric entity encodings and back.
    /// </summary>
    public class HTMLEncodingTests
    {
        [Test]
        public void TextRoundTripsThroughNamedAndNumericEntities()
        {
            const string text = "<p class=\"preis\">Grüße & 5 € für 'Bäcker'</p>";
            var named = HTMLEncoding.String2NamedHTML(text);
            // Quotes and apostrophes are escaped along with the markup characters, and letters
            // outside ASCII get named entities.
            Assert.AreEqual("&lt;p class=&quot;preis&quot;&gt;Gr&uuml;&szlig;e &amp; 5 &euro; f&uuml;r &apos;B&auml;cker&apos;&lt;/p&gt;", named);
            Assert.AreEqual(text, HTMLEncoding.HTML2String(named));

            var numeric = HTMLEncoding.String2UnicodeHTML("<ä & €>");
            // Every character becomes a decimal entity, spaces and ASCII ones included.
            Assert.AreEqual("&#60;&#228;&#32;&#38;&#32;&#8364;&#62;", numeric);
            Assert.AreEqual("<ä & €>", HTMLEncoding.HTML2String(numeric));

            // an escaped entity stays an entity; » has a named form
            Assert.AreEqual("&lt;", HTMLEncoding.HTML2String("&amp;lt;"));
            Assert.AreEqual("&raquo;", HTMLEncoding.String2NamedHTML("»"));
            Assert.AreEqual("»", HTMLEncoding.HTML2String("&raquo;"));
        }
    }
}
