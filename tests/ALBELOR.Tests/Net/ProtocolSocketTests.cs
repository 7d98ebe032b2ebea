using System.Net;
using System.Net.Sockets;
using System.Text;
using ALBELOR.Net;
using NUnit.Framework;

namespace ALBELOR.Tests.Net
{
    public class ProtocolSocketTests
    {
        ProtocolSocket Listener;

        [OneTimeSetUp]
        public void Listen()
        {
            // One listener serves HTTP and HL7 on the same port. The parsed request type picks the
            // answer.
            Listener = new ProtocolSocket(new IPAddressAndPort("127.0.0.1:0"), request => request switch
            {
                HttpRequest { Ready: true } http => new HttpResponse($"{http.Method} {http.Path} id={http["id"]} body={http.ContentText}"),
                HL7Request { Ready: true } hl7 => new HL7Response { Content = Encoding.ASCII.GetBytes("ACK:" + Encoding.ASCII.GetString(hl7.Content).Trim('\x0b', '\x1c', '\r')) },
                _ => null
            });
        }

        [OneTimeTearDown]
        public void Close() => Listener.Close();

        /// <summary>
        /// Sends the bytes on a new connection and reads until every expected text came back.
        /// </summary>
        string Exchange(string send, params string[] expected)
        {
            using var client = new TcpClient("127.0.0.1", Listener.ListenerPort);
            var stream = client.GetStream();
            stream.ReadTimeout = 5000;
            var bytes = Encoding.ASCII.GetBytes(send);
            stream.Write(bytes, 0, bytes.Length);
            var received = "";
            var buffer = new byte[4096];
            // Reading stops once every expected text is seen or the peer closes. A read past
            // ReadTimeout throws instead of hanging.
            while (!expected.All(received.Contains))
            {
                var n = stream.Read(buffer, 0, buffer.Length);
                if (n <= 0)
                    break;
                received += Encoding.ASCII.GetString(buffer, 0, n);
            }
            return received;
        }

        [Test]
        public void HttpRequestsOnOneKeptAliveConnectionAreAnsweredInTurn()
        {
            // Both requests go in one write. Content-Length 6 covers "id=7\r\n", and the POST id
            // is read from that body.
            var replies = Exchange(
                "GET /a?id=5 HTTP/1.1\r\nHost: x\r\n\r\n" +
                "POST /b HTTP/1.1\r\nHost: x\r\nContent-Type: text/plain\r\nContent-Length: 6\r\n\r\nid=7\r\n",
                "get /a id=5 body=", "post /b id=7 body=id=7");

            StringAssert.Contains("get /a id=5 body=", replies);
            StringAssert.Contains("post /b id=7 body=id=7", replies);
        }

        [Test]
        public void Hl7MessageOnTheSamePortIsAnswered()
        {
            // The whole reply is compared, so the answer carries no framing bytes around it.
            Assert.AreEqual("ACK:MSH|^~\\&|A", Exchange("\x0bMSH|^~\\&|A\x1c\r", "ACK:MSH|^~\\&|A"));
        }
    }
}
