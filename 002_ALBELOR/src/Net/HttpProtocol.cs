/*
 * Supplies the CRLF line ending, UTF-8 content encoding and ASCII encoding of header text.
 */
using System.Text;

namespace ALBELOR.Net;

public class HttpProtocol
{
    public const string CRLF = "\r\n";
    public static Encoding ContentEncoding = System.Text.Encoding.UTF8;

    public static byte[] GetHeaderBytes(string header)
    {
        return Encoding.ASCII.GetBytes(header);
    }
}
