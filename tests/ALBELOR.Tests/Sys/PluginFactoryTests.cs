using System;
using System.IO;
using System.Linq;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    /// <summary>
    /// The plugin the factory finds in this test assembly.
    /// </summary>
    public class CopyProgressPlugin : IFileCopyProgress
    {
        public int PercentCompleted => 42;
        public long BytesCompleted => 0;
        public long BytesTotal => 0;
    }

    public class PluginFactoryTests
    {
        [Test]
        public void PluginTypesAreCreatedFromAnAssemblyFile()
        {
            var file = typeof(PluginFactoryTests).Assembly.Location;

            var plugins = PluginFactory.CreateAllFromAssembly<IFileCopyProgress>(file).ToList();
            Assert.AreEqual(1, plugins.Count);
            Assert.AreEqual(42, plugins[0].PercentCompleted);

            // A module name without folder is looked for beside the library.
            var module = PluginFactory.LoadModule<IFileCopyProgress>(Path.GetFileName(file));
            Assert.AreEqual(42, module.PercentCompleted);
        }
    }
}
