using System;
using System.IO;
using System.Runtime.InteropServices;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    /// <summary>
    /// Sequential layout puts Tag at 0, Count at 4 after three padding bytes and Total at 8, giving
    /// 16 bytes on common ABIs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AlignmentSample
    {
        public byte Tag;
        public int Count;
        public long Total;
    }

    /// <summary>
    /// These values must match the C enum written into the check's declarations.
    /// </summary>
    public enum AlignmentSampleKind
    {
        First = 1,
        Last = 7,
    }

    /// <summary>
    /// A native library's import declarations: the types they use are what gets checked.
    /// </summary>
    public static class AlignmentSampleLib
    {
        [DllImport("sample")]
        public static extern int Fill(ref AlignmentSample sample, AlignmentSampleKind kind);
    }

    public class AlignmentChecksTests
    {
        /// <summary>
        /// dlsym comes from libdl.so.2, so this check only runs where that library exists.
        /// </summary>
        [DllImport("libdl.so.2")]
        static extern IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// Compiles the generated check file with the given C declarations and returns its size function.
        /// </summary>
        static AlignmentChecks.ALBELORSizeStructsDelegate BuildNativeCheck(string dir, string name, string declarations)
        {
            var checkFile = Path.Combine(dir, name + ".c");
            AlignmentChecks.DebugStructuresOfLibType(checkFile, "sample_sizes",
                "#include <stdint.h>\n#include <stddef.h>\n" + declarations, typeof(AlignmentSampleLib));
            // -shared and -fPIC build a library that can be loaded at run time.
            var compiler = new ProcessRunner("gcc", "-shared", "-fPIC", "-o", Path.Combine(dir, name + ".so"), checkFile);
            compiler.Run();
            Assert.AreEqual(0, compiler.ExitCode, string.Join("\n", compiler.Output));
            var lib = NativeLibraryManager.Load(dir, name + ".so");
            return Marshal.GetDelegateForFunctionPointer<AlignmentChecks.ALBELORSizeStructsDelegate>(dlsym(lib, "sample_sizes"));
        }

        [Test]
        public void GeneratedCCheckAgreesWithTheManagedLayoutAndCatchesAMismatch()
        {
            // Assume skips the test, rather than failing it, where gcc is absent.
            Assume.That(File.Exists("/usr/bin/gcc"), "needs gcc to build the generated check");
            var dir = Path.Combine(Path.GetTempPath(), "act-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            var currentDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir; // a failed check writes checkresult.txt here
            try
            {
                const string kinds = "enum AlignmentSampleKind { First = 1, Last = 7 };\n";
                var matching = BuildNativeCheck(dir, "same", kinds + "typedef struct { uint8_t Tag; int32_t Count; int64_t Total; } AlignmentSample;\n");
                // The generated file checks each field's offset as well as the size.
                StringAssert.Contains("offsetof( AlignmentSample, Total )", File.ReadAllText(Path.Combine(dir, "same.c")));
                Assert.DoesNotThrow(() => AlignmentChecks.CheckStructures(typeof(AlignmentSampleLib), matching));

                var packed = BuildNativeCheck(dir, "packed", kinds + "#pragma pack(1)\ntypedef struct { uint8_t Tag; int32_t Count; int64_t Total; } AlignmentSample;\n");
                // With pack(1) the struct is 1 + 4 + 8 = 13 bytes against the managed 16, so the
                // check throws and writes the mismatch to checkresult.txt.
                Assert.Throws<Exception>(() => AlignmentChecks.CheckStructures(typeof(AlignmentSampleLib), packed));
                StringAssert.Contains("? sizeof AlignmentSample", File.ReadAllText(Path.Combine(dir, "checkresult.txt")));
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
                Directory.Delete(dir, true);
            }
        }
    }
}
