using System;
using System.Security.Cryptography;

namespace Heijden.DNS
{
    /// <summary>
    /// The ushort matches the 16-bit DNS class field; CS, CH and HS take 2, 3 and 4.
    /// </summary>
    public enum Class : ushort
    {
        IN = 1	// the Internet
       ,CS		// the CSNET class (Obsolete - used only for examples in some obsolete RFCs)
       ,CH		// the CHAOS class
       ,HS		// Hesiod
    }

    /// <summary>
    /// Unlike Class, this adds ANY, which is meaningful only in questions.
    /// </summary>
    public enum QClass : ushort
    {
        IN = 1	// the Internet
       ,CS		// the CSNET class (Obsolete - used only for examples in some obsolete RFCs)
       ,CH		// the CHAOS class
       ,HS		// Hesiod
       ,ANY = 255	// any class
    }


    public enum TransportType
    {
        Udp,
        Tcp
    }
}
