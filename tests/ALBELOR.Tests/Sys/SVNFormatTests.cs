using System.Xml;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class SVNFormatTests
    {
        [Test]
        public void SvnLogTextBecomesXml()
        {
            // A unique folder keeps parallel or earlier runs apart.
            var dir = Path.Combine(Path.GetTempPath(), "albelor-svn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var txt = Path.Combine(dir, "svn.txt");
                // Entries are split by a blank line; message lines run from "Message:" to "----",
                // then the changed paths follow.
                File.WriteAllText(txt,
                    "Revision: 1042\nAuthor: mmeyer\nDate: 2008-03-03 14:22:11\nMessage:\nPreis wird gerundet\n----\nModified : /trunk/src/Preis.cs\n\n" +
                    "Revision: 1041\nAuthor: tschulze\nDate: 2008-03-02 09:05:00\nMessage:\nErste Version\nmit zwei Zeilen\n----\nAdded : /trunk/src/Preis.cs\nAdded : /trunk/README\n");
                var xml = Path.Combine(dir, "subversion.xml");

                SVNFormat.WriteXml(xml, SVNFormat.ReadTxt(txt));

                var doc = new XmlDocument();
                doc.Load(xml);
                // The output carries a stylesheet processing instruction for svn.xsl.
                Assert.AreEqual("type='text/xsl' href='svn.xsl'", doc.SelectSingleNode("/processing-instruction('xml-stylesheet')").Value);
                var entries = doc.SelectNodes("/svn/entry");
                Assert.AreEqual(2, entries.Count);
                var first = (XmlElement)entries[0];
                Assert.AreEqual("1042", first.GetAttribute("Revision"));
                Assert.AreEqual("mmeyer", first.GetAttribute("Author"));
                // The date is rewritten from "2008-03-03" to "03.03.2008"; the time is kept.
                Assert.AreEqual("03.03.2008 14:22:11", first.GetAttribute("Date"));
                Assert.AreEqual("Preis wird gerundet", first.GetAttribute("Message"));
                // Message lines are joined with the platform newline.
                Assert.AreEqual("Erste Version" + Environment.NewLine + "mit zwei Zeilen", ((XmlElement)entries[1]).GetAttribute("Message"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
