using System.IO;
using System.Text;

namespace ALBELOR.Sys
{
  public static class StreamExtensions
  {
    /// <summary>
    /// Writes the text as UTF-8 bytes with no byte order mark, length prefix or terminator.
    /// </summary>
    public static void WriteString(this Stream stream, string text)
    {
      byte[] bytes = Encoding.UTF8.GetBytes(text);

      stream.Write(bytes, 0, bytes.Length);
    }
  }
}
