using System;
using System.IO;

namespace ALBELOR.AV
{
    // given path return raw stream
    public interface IStreamProvidable
    {
        /// <summary>
        /// set-only; the interface offers no way to read the opener back
        /// </summary>
        Func<string, Stream> OpenStreamForPath { set;}
    }

}
