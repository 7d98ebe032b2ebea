using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class NativeLibraryManagerTests
    {
        /// <summary>
        /// dlsym from libdl.so.2 ties this test to Linux with glibc.
        /// </summary>
        [DllImport("libdl.so.2")]
        static extern IntPtr dlsym(IntPtr handle, string symbol);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr ZlibVersion();

        [Test]
        public void NativeLibraryIsLoadedByPathAndItsSymbolsCalled()
        {
            // Common library folders on x86-64, arm64 and other layouts.
            var dir = new[] { "/lib/x86_64-linux-gnu", "/lib/aarch64-linux-gnu", "/usr/lib64", "/lib64", "/usr/lib" }
                .FirstOrDefault(d => File.Exists(Path.Combine(d, "libz.so.1")));
            // Without zlib the test is reported inconclusive, not failed.
            Assume.That(dir, Is.Not.Null, "no libz.so.1 on this system");

            var handle = NativeLibraryManager.Load(dir, "libz.so.1");
            Assert.AreNotEqual(IntPtr.Zero, handle);
            // Loading the same library a second time returns the same handle.
            Assert.AreEqual(handle, NativeLibraryManager.Load(dir, "libz.so.1"));

            // zlibVersion returns a pointer to a C string.
            var zlibVersion = Marshal.GetDelegateForFunctionPointer<ZlibVersion>(dlsym(handle, "zlibVersion"));
            StringAssert.StartsWith("1.", Marshal.PtrToStringAnsi(zlibVersion()));
        }
    }
}
