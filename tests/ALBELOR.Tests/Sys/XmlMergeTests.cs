using System.IO;
using System.Linq;
using System.Xml;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class XmlMergeTests
    {
        string Dir;

        [SetUp]
        public void CreateDir()
        {
            // A random folder name keeps tests apart; TearDown removes it with all contents.
            Dir = Path.Combine(Path.GetTempPath(), "xmt-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(Dir, "parts"));
        }

        [TearDown]
        public void DeleteDir() => Directory.Delete(Dir, true);

        [Test]
        public void MergeExpandsIncludesFromASubfolderIntoTheTarget()
        {
            // The wildcard include is resolved against main.xml's folder.
            File.WriteAllText(Path.Combine(Dir, "main.xml"), "<?xml version=\"1.0\"?>\n<config><item id=\"main\"/><include name=\"parts/*.xml\"/></config>");
            File.WriteAllText(Path.Combine(Dir, "parts", "a.xml"), "<?xml version=\"1.0\"?>\n<part id=\"a\"><value>1</value><include name=\"deeper/c.xml\"/></part>");
            Directory.CreateDirectory(Path.Combine(Dir, "parts", "deeper"));
            // An included file without an XML declaration is accepted.
            File.WriteAllText(Path.Combine(Dir, "parts", "deeper", "c.xml"), "<leaf id=\"c\"/>");
            File.WriteAllText(Path.Combine(Dir, "parts", "b.xml"), "<part id=\"b\"><value>2</value></part>");
            var target = Path.Combine(Dir, "merged.xml");

            XmlMerge.Merge(Path.Combine(Dir, "main.xml"), target);

            var merged = new XmlDocument();
            merged.Load(target);
            // Only the set of merged parts is checked, not the order the wildcard yields them in.
            CollectionAssert.AreEquivalent(new[] { "a", "b" },
                merged.DocumentElement.SelectNodes("part").Cast<XmlElement>().Select(e => e.GetAttribute("id")));
            Assert.AreEqual("2", merged.DocumentElement.GetNodeById("b").InnerText);
            // an include inside an included file is resolved against that file's folder
            Assert.IsNotNull(merged.DocumentElement.SelectSingleNode("part[@id='a']/leaf[@id='c']"));
        }

        [Test]
        public void PosDocumentElementsTellFileLineAndColumn()
        {
            var path = Path.Combine(Dir, "pos.xml");
            File.WriteAllText(path, "<root>\n  <child/>\n</root>");

            var doc = new XmlPosDocument();
            doc.LoadFromFile(path);

            var child = (XmlPosElement)doc.DocumentElement.FirstChild;
            // The position text is the full path followed by "(line,column)".
            Assert.AreEqual(Path.GetFullPath(path) + "(2,4)", child.ToString());
        }
    }
}
