using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ALBELOR.Sys;
using NUnit.Framework;

namespace ALBELOR.Tests.Sys
{
    public class MailHelperTests
    {
        /// <summary>
        /// Answers one SMTP session on the listener and returns the message text it was given.
        /// </summary>
        static string ReceiveOneMail(TcpListener listener)
        {
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            var message = new StringBuilder();
            // The client waits for this 220 greeting before it sends anything.
            writer.WriteLine("220 localhost ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // SMTP commands are case-insensitive.
                var command = line.ToUpperInvariant();
                if (command.StartsWith("EHLO") || command.StartsWith("HELO"))
                    writer.WriteLine("250 localhost");
                else if (command.StartsWith("DATA"))
                {
                    writer.WriteLine("354 go ahead");
                    // A line holding only "." ends the message; null guards against a dropped
                    // connection.
                    while ((line = reader.ReadLine()) != "." && line != null)
                        message.AppendLine(line);
                    writer.WriteLine("250 queued");
                }
                else if (command.StartsWith("QUIT"))
                {
                    writer.WriteLine("221 bye");
                    // After QUIT the session ends and the collected text is returned.
                    break;
                }
                else
                    writer.WriteLine("250 ok");
            }
            return message.ToString();
        }

        [Test]
        public void ClientFromHostAndPortSendsAMail()
        {
            // Port 0 lets the system pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // Send blocks until the session is over, so the server side must run on another
                // thread.
                var received = Task.Run(() => ReceiveOneMail(listener));

                // The server is given as "host:port" in one string.
                using (var smtp = MailHelper.CreateSmtpClient("127.0.0.1:" + port))
                    smtp.Send(new MailMessage("from@example.org", "to@example.org", "Greeting", "Hello by mail"));

                // The timeout makes a stuck session fail instead of hanging the run.
                Assert.IsTrue(received.Wait(10000));
                StringAssert.Contains("Subject: Greeting", received.Result);
                StringAssert.Contains("Hello by mail", received.Result);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
