using System;
using System.Net;

namespace ALBELOR.Net;

public class IPAddressAndPort
{
    public IPAddress IPAddr = IPAddress.Any;
    public int Port = 80;
    public string Mask;

    public IPAddressAndPort(IPAddress ipAddress, int port)
    {
        IPAddr = ipAddress;
        Port = port;
    }

    public IPAddressAndPort(IPAddressAndPort original) :
        this(original.IPAddr, original.Port)
    { }

    public IPAddressAndPort(string addrPortCert)
    {
        // An empty string keeps the defaults, any address and port 80.
        if (string.IsNullOrEmpty(addrPortCert)) return;

        var addrPort = addrPortCert.Split(new[] { ',', ';' })[0];
        int i = addrPort.IndexOf(":");
        if (i > 0)
        {
            // The port is cut off first, so a mask must come before the colon.
            Port = int.Parse(addrPort[(i + 1)..]);
            addrPort = addrPort[..i];
        }

        i = addrPort.IndexOf("/");
        if (i > 0)
        {
            Mask = addrPort[(i + 1)..];
            addrPort = addrPort[..i];
        }

        // Empty or "*" keeps IPAddress.Any.
        if (addrPort == string.Empty || addrPort == "*") return;

        var addrElem = addrPort.Split('.');
        if (addrElem.Length != 4) throw new Exception("ipaddress " + addrPort + " cannot be parsed");
        var buf = new byte[4];
        // Throws for a part that is not a number from 0 to 255.
        for (int j = 0; j < 4; j++) buf[j] = byte.Parse(addrElem[j]);
        IPAddr = new IPAddress(buf);
    }

    public override bool Equals(object obj)
    {
        // Other types fall back to reference equality.
        if (obj is not IPAddressAndPort right) return base.Equals(obj);
        return Equals(IPAddr, right.IPAddr) && (Port == right.Port);
    }

    public override int GetHashCode() => IPAddr.GetHashCode() ^ Port;

    public override string ToString() => AddressAndPort;
    public string AddressAndPort => $"{IPAddr}:{Port}";
}
