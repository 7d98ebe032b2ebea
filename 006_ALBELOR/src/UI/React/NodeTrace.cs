/*
 * Captures the current call stack as a list of file, line, column and method-name entries, leaving
 * out frames declared in this assembly and methods marked Hidden. When a frame has no file
 * information, GetMethodLocation reads the method's first source position from a portable PDB,
 * embedded or stored next to the assembly. Traces are compared entry by entry, and Contains checks
 * whether one trace appears as a contiguous run inside a longer one.
 */
using ALBELOR.UI.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;

namespace ALBELOR.UI.React
{
    public static class MethodInfoExtension
    {
        /// <summary>
        /// Returns null when the assembly has no file location, when no portable PDB can be opened,
        /// or when the method has no visible sequence point.
        /// </summary>
        public static (string file, SequencePoint point)? GetMethodLocation(this MethodInfo methodInfo)
        {
            if (methodInfo == null) throw new ArgumentNullException(nameof(methodInfo));
            string path = methodInfo.DeclaringType?.Assembly.Location;
            if (string.IsNullOrEmpty(path))
                return default;
            using var stream = File.OpenRead(path);
            using var peReader = new PEReader(stream);
            // An embedded portable PDB takes precedence; only when none exists is an associated
            // PDB file looked up from the assembly path.
            var pePdbReader = peReader.ReadDebugDirectory()
                    .Where(entry => entry.Type == DebugDirectoryEntryType.EmbeddedPortablePdb)
                    .Select(entry => peReader.ReadEmbeddedPortablePdbDebugDirectoryData(entry))
                    .FirstOrDefault();
            try
            {
                if (pePdbReader == null)
                {
                    if (!peReader.TryOpenAssociatedPortablePdb(path, File.OpenRead, out var provider, out string? pdbPath) || provider == null)
                    {
                        provider?.Dispose();
                        return null;
                    }
                    pePdbReader = provider;
                }

                var reader = pePdbReader.GetMetadataReader(MetadataReaderOptions.ApplyWindowsRuntimeProjections);
                var method = MetadataTokens.MethodDefinitionHandle(methodInfo!.MetadataToken);
                var generationMethod = reader.GetMethodDebugInformation(method);
                if (!generationMethod.SequencePointsBlob.IsNil)
                {
                    // The first non-hidden sequence point stands for the method's start, giving
                    // its document and line.
                    var firstPoint = generationMethod.GetSequencePoints().FirstOrDefault(sp => !sp.IsHidden);
                    if (!firstPoint.Document.IsNil)
                    {
                        var doc = reader.GetDocument(firstPoint.Document);
                        return (reader.GetString(doc.Name), firstPoint);
                    }
                }
                return null;
            }
            finally
            {
                // The PDB reader provider is disposed on every path, including the early null
                // return.
                pePdbReader?.Dispose();
            }
        }
    }

    public class StackEntry
    {
        public string File;
        public int Line, Col;
        public string Method;

        public override bool Equals(object obj)
        {
            // Against an object that is not a StackEntry, comparison falls back to reference
            // equality.
            if (!(obj is StackEntry other)) return base.Equals(obj);
            return File == other.File && Line == other.Line && Col == other.Col && Method == other.Method;
        }
        public override int GetHashCode()
        {
            int hashCode = 1401714763;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(File);
            hashCode = hashCode * -1521134295 + Line.GetHashCode();
            hashCode = hashCode * -1521134295 + Col.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Method);
            return hashCode;
        }
        public override string ToString()
        {
            return $"{File}({Line},{Col}): {Method}";
        }
    }
    public class NodeTrace
    {
        public StackEntry[] Entries;
        /// <summary>
        /// The attribute type must match exactly, so subclasses of HiddenAttribute are not
        /// recognised.
        /// </summary>
        static bool HasHiddenAttribute(MethodBase method)
        {
            return method.GetCustomAttributes(false).Any(a => a.GetType() == typeof(HiddenAttribute));
        }
        public bool Contains(NodeTrace other)
        {
            // Requires this trace to be at least one entry longer than other, so two equal traces
            // never contain each other.
            return ArrayContains(this.Entries, other.Entries, 1);
        }
        public static bool ArraysEquals<T>(T[] a1, T[] a2)
        {
            // The count is the longer length, so arrays of different lengths compare unequal
            // through the bounds checks.
            return ArraysEquals(a1, 0, a2, 0, System.Math.Max(a1.Length, a2.Length));
        }
        private static bool ArraysEquals<T>(T[] a1, int offset1, T[] a2, int offset2, int count)
        {
            if (count > a1.Length - offset1) return false;
            if (count > a2.Length - offset2) return false;
            for (int i = 0; i < count; i++)
                if (!a1[i + offset1].Equals(a2[i + offset2])) return false;
            return true;
        }
        /// <summary>
        /// Slides a2 across a1 at every offset from 0 to the length difference; for lengths 5 and 3
        /// it tries offsets 0, 1 and 2.
        /// </summary>
        private static bool ArrayContains<T>(T[] a1, T[] a2, int minDiff = 0)
        {
            int diff = a1.Length - a2.Length;
            if (diff < minDiff) return false;
            for (int i = 0; i <= diff; i++)
                if (ArraysEquals(a1, i, a2, 0, a2.Length)) return true;
            return false;
        }
        static IEnumerable<StackEntry> ParseFrames()
        {
            // Passing true asks for file, line and column information where symbols are available.
            var frames = new StackTrace(true).GetFrames();
            var asm = Assembly.GetExecutingAssembly();
            foreach (var frame in frames)
            {
                var method = frame.GetMethod();
                var declAsm = method.DeclaringType?.Assembly;
                // Frames from the assembly that declares NodeTrace are skipped, so the trace
                // begins at outside calling code.
                if (declAsm == asm) continue;
                if (HasHiddenAttribute(method)) continue;
                string filename = frame.GetFileName();
                // A frame without a file name and without a PDB location is dropped from the
                // trace.
                if (string.IsNullOrEmpty(filename))
                {
                    var tup = (method as MethodInfo)?.GetMethodLocation();
                    if (tup.HasValue)
                        yield return new StackEntry { File = tup.Value.file, Line = tup.Value.point.StartLine, Col = tup.Value.point.StartColumn, Method = method.Name };
                }
                else
                    yield return new StackEntry { File = filename, Line = frame.GetFileLineNumber(), Col = frame.GetFileColumnNumber(), Method = method.Name };
            }
        }
        public NodeTrace()
        {
            Entries = ParseFrames().ToArray();
        }
    }
}
