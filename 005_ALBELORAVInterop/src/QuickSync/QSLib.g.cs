using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using static ALBELOR.Sys.AlignmentChecks;

namespace ALBELOR.AV.Interop.QuickSync
{
    [SuppressUnmanagedCodeSecurity]
    public class QSLib
    {
        private const string ACLQSDllPath = "aclqs.dll";
        public const int MSDK_MAX_FILENAME_LEN = 1024;

        static Type[] CheckedTypes = new Type[]
        {
            typeof(DecodeInputParams),
            typeof(mfxBitstream),
            typeof(mfxFrameSurface1),
            typeof(mfxFrameInfo),
            typeof(mfxFrameData),
            typeof(mfxInfoMFX)
        };

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AddOneCallback(int number);
        [DllImport(ACLQSDllPath, CallingConvention = CallingConvention.Cdecl)] public static extern int AddOne(AddOneCallback cb, int number);
        [DllImport(ACLQSDllPath, CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)] public static extern int Encode(ref InputParams inputParams);
        [DllImport(ACLQSDllPath, CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)] public static extern int Decode(ref DecodeInputParams inputParams);
        [DllImport(ACLQSDllPath, CallingConvention = CallingConvention.Cdecl)] public static unsafe extern void* gpu_memcpy(void* d, void* s, nuint size);
        [DllImport(ACLQSDllPath, CallingConvention = CallingConvention.Cdecl)] public static unsafe extern void* gpu_memcpy_sse41(void* d, void* s, nuint size);
        [DllImport(ACLQSDllPath, CallingConvention = CallingConvention.Cdecl)] public static unsafe extern int gpu_memcpy_sse41_stream(void* d, void* s, nuint size);
        [DllImport(ACLQSDllPath, CallingConvention = CallingConvention.Cdecl)] public static unsafe extern int gpu_memcpy_avx2(void* d, void* s, nuint size);
        [DllImport(ACLQSDllPath, CallingConvention = CallingConvention.Cdecl)] [return: MarshalAs(UnmanagedType.I4)] public static extern int CheckField(int index);

        public static uint MFX_CODEC_AVC = MFX_MAKEFOURCC('A', 'V', 'C', ' ');
        public static uint MFX_CODEC_MPEG2 = MFX_MAKEFOURCC('M', 'P', 'G', '2');
        public static uint MFX_CODEC_VC1 = MFX_MAKEFOURCC('V', 'C', '1', ' ');

        public static uint MFX_FOURCC_NV12 = MFX_MAKEFOURCC('N', 'V', '1', '2');
        public static uint MFX_FOURCC_YV12 = MFX_MAKEFOURCC('Y', 'V', '1', '2');
        public static uint MFX_FOURCC_YUY2 = MFX_MAKEFOURCC('Y', 'U', 'Y', '2');
        public static uint MFX_FOURCC_RGB3 = MFX_MAKEFOURCC('R', 'G', 'B', '3');
        public static uint MFX_FOURCC_RGB4 = MFX_MAKEFOURCC('R', 'G', 'B', '4');
        public static uint MFX_FOURCC_P8 = 41;

        static int AddOneHandler(int number)
        {
            return number + 1;
        }

        static QSLib()
        {
            CheckTypes();
        }

        static void CheckTypes()
        {
            int index = 0;

            foreach (Type type in CheckedTypes)
            {
                foreach (FieldInfo field in GetAllFields(type))
                {
                    string name = field.Name;
                    int clrOffset = (int)Marshal.OffsetOf(type, name);
                    int cOffset = CheckField(++index);
                    if (clrOffset != cOffset)
                    {
                        string msg = "offset error " + type.Name + "." + name + " c#:" + clrOffset + " c:" + cOffset;
                        Debug.WriteLine(msg);

                        GenTypesCode();
                        throw new Exception(msg);
                    }
                }
            }
        }

        public static void GenTypesCode()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("\tswitch (index) {");

            int index = 0;
            foreach (Type type in CheckedTypes)
            {
                string typeName = IncludeName(type);
                foreach (FieldInfo field in GetAllFields(type))
                {
                    string name = field.Name;
                    string name2 = name;
                    if (name.StartsWith("_")) name2 = name.Substring(1);
                    sb.AppendLine(string.Format("\t\tcase {0}: return (int)offsetof({1},{2});", ++index, typeName, name2));
                }
            }

            sb.AppendLine("\t}");

            string[] lines = File.ReadAllLines(@"C:\Projekt\albelor\Lib.Dev\QuickSync\aclqs\src\aclqs_lib.cpp");

            StringBuilder sb2 = new StringBuilder();

            int count = 0;
            foreach (string line in lines)
            {
                if (line.TrimStart().StartsWith("// GENERATEDTYPES"))
                {
                    if (count == 0) { sb2.AppendLine(line); sb2.Append(sb.ToString()); }
                    count++;
                }

                if (count == 1) continue;

                sb2.AppendLine(line);
            }

            File.WriteAllText(@"C:\Projekt\albelor\Lib.Dev\QuickSync\aclqs\src\aclqs_lib.cpp", sb2.ToString(), Encoding.UTF8);
        }

        static FieldInfo[] GetAllFields(Type type)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Where(f => !ALBELOR.Sys.AlignmentChecks.IsExcluded(f)).ToArray();
            return fields;
        }

        static uint MFX_MAKEFOURCC(char A, char B, char C, char D)
        {
            return A + ((uint)B << 8) + ((uint)C << 16) + ((uint)D << 24);
        }

    }
}
