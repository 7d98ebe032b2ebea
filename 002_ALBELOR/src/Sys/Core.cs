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
        /// through the provider.
        /// </summary>
        public static void Init()
        {
            lock (LockObject)
            {
                if (_Initialized)
                    return;
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                _Initialized = true;
            }
        }
    }
}
