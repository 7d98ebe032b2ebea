using System;
using System.IO;
using System.Linq;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class FileToolsTests
    {
        string Dir;

        [SetUp]
        public void CreateDir()
        {
            Dir = Path.Combine(Path.GetTempPath(), "ftt-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Dir);
        }

        [TearDown]
        public void DeleteDir() => Directory.Delete(Dir, true);

        string Write(string relativePath, string text)
        {
            var path = Path.Combine(Dir, relativePath);
            // Parent folders are created so nested relative paths can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Test]
        public void CopyMergeMoveDeleteAndWriteIfChanged()
        {
            var src = Path.Combine(Dir, "src");
            Write("src/a.txt", "a");
            Write("src/sub/b.txt", "b");
            Write("src/.git/c.txt", "c");

            // Copy: recursive, dot folders skipped; a second copy finds nothing newer.
            var copy = Path.Combine(Dir, "copy");
            FileTools.Copy(src, copy);
            Assert.AreEqual("b", File.ReadAllText(Path.Combine(copy, "sub", "b.txt")));
            Assert.IsFalse(Directory.Exists(Path.Combine(copy, ".git")));

            // Merge-move into an existing tree: a file of another length replaces the target.
            var merged = Path.Combine(Dir, "merged");
            // This file differs in length from src/a.txt, which is what makes the merge replace
            // it.
            Write("merged/a.txt", "older and longer");
            Write("merged/keep.txt", "k");
            var processed = 0;
            // src holds three files, .git/c.txt among them. The reported counts total 3 and src is
            // gone afterwards.
            FileTools.MoveOrCopyDirectoryWithMerge(src, merged, move: true, n => processed += n);
            Assert.AreEqual("a", File.ReadAllText(Path.Combine(merged, "a.txt")));
            // keep.txt has no counterpart in src, so the merge leaves it alone.
            Assert.AreEqual("k", File.ReadAllText(Path.Combine(merged, "keep.txt")));
            Assert.AreEqual("b", File.ReadAllText(Path.Combine(merged, "sub", "b.txt")));
            Assert.AreEqual(3, processed);
            Assert.IsFalse(Directory.Exists(src));

            // Retry move over an existing file, retry delete.
            var moved = Write("moved.txt", "old");
            // retryCount 0 allows a single attempt. The existing target is overwritten.
            FileTools.MoveWithRetry(Path.Combine(merged, "keep.txt"), moved, retryCount: 0);
            Assert.AreEqual("k", File.ReadAllText(moved));
            FileTools.DeleteWithRetry(moved, retryCount: 0);
            Assert.IsFalse(File.Exists(moved));

            // Write only if changed, the old text kept as a dated backup.
            var config = Path.Combine(Dir, "config.xml");
            // The result is true when the file was written and false when the text was unchanged.
            Assert.IsTrue(FileTools.WriteAllText("<a/>", config, onlyIfChanged: true, withBackup: true));
            Assert.IsFalse(FileTools.WriteAllText("<a/>", config, onlyIfChanged: true, withBackup: true));
            Assert.IsTrue(FileTools.WriteAllText("<b/>", config, onlyIfChanged: true, withBackup: true));
            Assert.AreEqual("<b/>", File.ReadAllText(config));
            // Exactly one backup exists: the first write had no old text and the unchanged write
            // made none.
            Assert.AreEqual("<a/>", File.ReadAllText(Directory.GetFiles(Dir, "config.*.bak").Single()));

            // A temp file lives as long as its using block.
            string tempPath;
            using (var temp = new TempFile("ftt-" + Path.GetRandomFileName(), "t"))
            {
                tempPath = temp.FilePath;
                Assert.AreEqual("t", File.ReadAllText(tempPath));
            }
            // Disposing the temp file deletes it.
            Assert.IsFalse(File.Exists(tempPath));
        }

        [Test]
        public void UpdatePackageListsFilesWithMD5AndRoundTrips()
        {
            var app = Path.Combine(Dir, "app");
            Directory.CreateDirectory(app);
            var exe = Path.Combine(app, "ALBELOR.dll");
            // A copy of the real assembly gives a version to read back.
            File.Copy(typeof(FileTools).Assembly.Location, exe);
            Write("app/data/x.txt", "hello");
            // .DS_Store must not appear in the file list.
            Write("app/.DS_Store", "skip");

            UpdatePackage.GenerateVersionInfo(exe, Dir);

            var pkg = UpdatePackage.Load(File.ReadAllBytes(Path.Combine(Dir, UpdatePackage.VersionFileName)));
            Assert.AreEqual(typeof(FileTools).Assembly.GetName().Version, pkg.Version);
            Assert.AreEqual("app" + Path.DirectorySeparatorChar, pkg.BaseDir);
            var x = pkg.Files.Single(f => f.Path == Path.Combine("data", "x.txt"));
            Assert.AreEqual(5, x.Length);
            // This is the MD5 of the five bytes of "hello". The upper-casing makes the check
            // independent of the stored case.
            Assert.AreEqual("5D41402ABC4B2A76B9719D911017C592", x.MD5Hash.ToUpperInvariant());
            CollectionAssert.AreEquivalent(new[] { "ALBELOR.dll", Path.Combine("data", "x.txt") }, pkg.Files.Select(f => f.Path));
        }
    }
}
