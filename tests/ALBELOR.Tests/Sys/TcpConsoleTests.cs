using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class TcpConsoleTests
    {
        [Test]
        public void ClientLinesAreAnsweredByTheServerHandler()
        {
            // The handler's reply is written as given, so it must end its own line.
            var server = new TcpConsole { OnReadLine = line => "echo " + line + "\n" };
            // Listen returns the port the server got.
            var port = server.Listen();
            try
            {
                var client = new TcpConsole("127.0.0.1", port, TimeSpan.FromSeconds(5));
                client.WriteLine("one");
                client.WriteLine("two");
                // Read keeps reading, so Take bounds it.
                CollectionAssert.AreEqual(new[] { "echo one", "echo two" }, client.Read().Take(2).ToArray());
            }
            finally
            {
                server.Close();
            }
        }

        [Test]
        public void ReadConnectsAgainAfterTheServerClosed()
        {
            // Each connection gets one line, then the server side is done with it.
            var server = new TcpConsole { OnClientStream = stream => stream.WriteString("hi\n") };
            var port = server.Listen();
            try
            {
                var client = new TcpConsole("127.0.0.1", port, TimeSpan.FromSeconds(5));
                // The null marks the lost connection; Read then connects again and gets "hi" once
                // more.
                CollectionAssert.AreEqual(new[] { "hi", null, "hi" }, client.Read().Take(3).ToArray());
            }
            finally
            {
                server.Close();
            }
        }
    }
}
