using System.Linq;
using System.Net;
using ALBELOR.Net;

namespace ALBELOR.Net;

public class AsyncReceiveBuffer
{
    /// <summary>
    /// length of the buffer
    /// </summary>
    private const int length = 1024;

    readonly SsdpSocket socket;
    readonly byte[] buffer = new byte[length];
    /// <summary>
    /// Always between 0 and length (1024) while the setter below receives values in that range.
    /// </summary>
    int bytes_received;

    public EndPoint SenderEndPoint = new IPEndPoint(IPAddress.Any, 1307);

    public AsyncReceiveBuffer(SsdpSocket socket)
    {
        this.socket = socket;
    }

    /// <summary>
    /// The buffer is exposed as an array (hiding the implementation)
    /// so that the socket can operate on it directly.
    /// </summary>
    public byte[] Buffer => buffer;

    /// <summary>
    /// The number of bytes received into the buffer is tracked here.
    /// The set operation clears the bytes following the latest reception.
    /// If the received bytes are not cleared, the receiver will see some
    /// interesting remains past the latest received message.
    /// </summary>
    public int BytesReceived
    {
        get => bytes_received;
        // Zeroes everything after the new count; for example a value of 100 clears indexes 100 to
        // 1023, so text read from the buffer ends at the latest datagram.
        set
        {
            byte[] clear_buffer = buffer;
            for (var i = value; i < length; ++i)
            {
                clear_buffer[i] = 0;
            }
            bytes_received = value;
        }
    }

    public SsdpSocket Socket => socket;
}
