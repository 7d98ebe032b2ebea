using System.Text;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Start-up of the library's runtime needs; Init may be called any number of times.
    /// </summary>
    public static class Core
    {
        static bool _Initialized;
        static readonly object LockObject = new object();

        /// <summary>
        /// Makes the code-page encodings (e.g. windows-1252) available, which .NET provides only
        /// through the provider. .NET Framework has them built in; under Mono the provider breaks
        /// Encoding.GetEncoding(0), which SharpZipLib needs.
        /// </summary>
        public static void Init()
        {
            lock (LockObject)
            {
                if (_Initialized)
                    return;
#if NET
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
#endif
                _Initialized = true;
            }
        }
    }
}
