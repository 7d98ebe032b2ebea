using System.Reflection;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class ConfigTests
    {
        public class Settings
        {
            public int Port;
            public string Name;
            public string[] Hosts;
            public bool Debug;
        }

        string dir;
        /// <summary>
        /// These must match private static fields of Tools by name. A renamed field gives a null
        /// FieldInfo, and these calls then fail.
        /// </summary>
        readonly string[] toolsFields = { "_ExePath", "_ExeDirectory", "_AppDirectory", "_ExeDirectoryOverride" };
        object[] savedTools;

        static FieldInfo ToolsField(string name) => typeof(Tools).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// EtcHandler looks in ../etc beside the exe directory, which Tools caches process-wide:
        /// the cache is cleared so the exe directory can point into a temp dir, and restored after.
        /// </summary>
        [SetUp]
        public void UseTempExeDirectory()
        {
            dir = Path.Combine(Path.GetTempPath(), "albelor-config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            // The cached values are saved before being cleared so TearDown can restore them.
            savedTools = toolsFields.Select(f => ToolsField(f).GetValue(null)).ToArray();
            foreach (var f in toolsFields)
                ToolsField(f).SetValue(null, null);
            // The exe directory is a bin folder so that ../etc resolves to dir/etc.
            Tools.SetExeDirectory(Path.Combine(dir, "bin"));
        }

        [TearDown]
        public void Restore()
        {
            for (int i = 0; i < toolsFields.Length; i++)
                ToolsField(toolsFields[i]).SetValue(null, savedTools[i]);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// JSON settings are created and read back from ../etc, overlaid from a .txt file and from
        /// variables; appSettings XML is loaded, changed, saved and merged.
        /// </summary>
        [Test]
        public void SettingsAreLoadedSavedAndOverlaid()
        {
            var etc = Path.Combine(dir, "etc");
            // When no app.json exists, the given default is written out, creating etc as well.
            Assert.AreEqual(81, EtcHandler<Settings>.LoadOrCreate("app", new Settings { Port = 81 }).Port);
            StringAssert.Contains("\"Port\": 81", File.ReadAllText(Path.Combine(etc, "app.json")));
            File.WriteAllText(Path.Combine(etc, "app.json"), "{\"Port\": 99, \"Name\": \"n\"}");
            // Each call reads the file again, so the hand-written values are seen.
            Assert.AreEqual(("n", 99), (EtcHandler<Settings>.LoadOrCreate("app").Name, EtcHandler<Settings>.LoadOrCreate("app").Port));

            // Lines starting with '#' are skipped, keys match fields by upper-case name, and a
            // comma list fills the string array.
            File.WriteAllText(Path.Combine(etc, "Settings.txt"), "# comment\nPORT=7\nHOSTS=h1,h2\nDEBUG=true\n");
            var fromFile = EtcHandler<Settings>.LoadFromEnvironmentFile();
            Assert.AreEqual((7, "h1|h2", true), (fromFile.Port, string.Join("|", fromFile.Hosts), fromFile.Debug));
            // The lookup returns null for unset names, so those fields keep their values from
            // fromFile.
            var fromVars = EtcHandler<Settings>.LoadFromEnvironment(fromFile, name => name == "NAME" ? "env" : null);
            Assert.AreEqual(("env", 7), (fromVars.Name, fromVars.Port));

            var configFile = Path.Combine(dir, "app.config");
            File.WriteAllText(configFile, "<configuration><appSettings><add key=\"a\" value=\"1\"/><add key=\"b\" value=\"2\"/></appSettings></configuration>");
            var settings = new AppSettings(configFile);
            Assert.IsFalse(settings.Modified);
            settings["c"] = "3";
            Assert.IsTrue(settings.Modified);
            settings.Save(configFile);
            Assert.IsFalse(settings.Modified);

            var otherFile = Path.Combine(dir, "other.config");
            File.WriteAllText(otherFile, "<configuration><extra><add key=\"b\" value=\"20\"/></extra></configuration>");
            var reloaded = new AppSettings(configFile);
            // Merging the "extra" section overrides b and leaves a and c as they were.
            reloaded.Merge(new AppSettings(otherFile, "extra"));
            Assert.AreEqual(("1", "20", "3"), (reloaded["a"], reloaded["b"], reloaded["c"]));
            // a file without the section gives empty settings
            Assert.IsNull(new AppSettings(otherFile)["b"]);
        }
    }
}
