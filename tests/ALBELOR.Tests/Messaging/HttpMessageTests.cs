/*
 * Runs an HttpMessageServer behind a ProtocolSocket on a loopback port and an HttpMessageClient
 * against it. The test checks four things: messages the client sends reach the server's callback;
 * messages the server sends reach the client's handler in order; the server reports a message as
 * delivered once a later poll acknowledges it; and a message whose handler threw is delivered
 * again.
 */
using System.Collections.Concurrent;
using ALBELOR.Messaging;
using ALBELOR.Net;
using ALBELOR.UI.Web;
using NUnit.Framework;

namespace ALBELOR.Tests.Messaging
{
    public class HttpMessageTests
    {
        public class Order
        {
            public int Number;
        }

        [Test]
        public void MessagesPassBothWaysOverTheLongPoll()
        {
            var serializer = new Serializer(typeof(Order));
            var atServer = new BlockingCollection<Message>();
            var atClient = new BlockingCollection<Message>();
            var delivered = new BlockingCollection<Message>();
            // atServer collects what the client sends and delivered collects what the client has
            // acknowledged, as the assertions below read them.
            var server = new HttpMessageServer(atServer.Add, serializer, "secret", delivered.Add) { PeekTimeout = TimeSpan.FromSeconds(2), DebugQueue = false };
            // hosted the way the web server hosts its handlers
            var listener = new ProtocolSocket(new IPAddressAndPort("127.0.0.1:0"), request =>
            {
                // Anything that is not a complete HttpRequest yields no response here.
                if (!(request is HttpRequest { Ready: true } http))
                    return null;
                var args = new HttpHandlerArgs(null, http);
                // A request the server does not take gets NotFound; one it takes without setting a
                // response gets a plain "ok".
                return server.HandleRequest(args) ? args.Response ?? new HttpResponse("ok") : new HttpResponse("?") { Status = HttpResponse.Header.NotFound };
            });
            // the handler fails on its first call for order 8
            var failed = false;
            Action<Message> handler = m =>
            {
                // The flag makes only the first delivery of order 8 throw, so the copy that comes
                // again reaches atClient.
                if (((Order)m.Data).Number == 8 && !failed) { failed = true; throw new InvalidOperationException("busy"); }
                atClient.Add(m);
            };
            var client = new HttpMessageClient($"http://127.0.0.1:{listener.ListenerPort}/messageexchange", handler, serializer, "secret") { RetryInterval = TimeSpan.FromMilliseconds(100) };
            try
            {
                // more sends than connections per host: each gives its connection back
                Message pushed = null;
                for (int number = 3; number <= 5; number++)
                {
                    var message = new Message(new Order { Number = number });
                    // Send runs on a task with a ten second limit, so a send that blocks fails the
                    // test instead of hanging it.
                    Assert.IsTrue(System.Threading.Tasks.Task.Run(() => client.Send(message)).Wait(10000));
                    Assert.IsTrue(atServer.TryTake(out pushed, 5000));
                }
                // pushed keeps the last message taken, so this checks that order 5 came after 3
                // and 4.
                Assert.AreEqual(5, ((Order)pushed.Data).Number);

                var first = new Message(new Order { Number = 6 });
                server.Send(first);
                server.Send(new Message(new Order { Number = 7 }));
                Assert.IsTrue(atClient.TryTake(out var polled, 5000));
                // Matching by ID shows the message kept its identity across the exchange.
                Assert.AreEqual(first.ID, polled.ID);
                Assert.IsTrue(atClient.TryTake(out polled, 5000));
                Assert.AreEqual(7, ((Order)polled.Data).Number);
                // the next poll acknowledged the first message
                Assert.IsTrue(delivered.TryTake(out var acked, 5000));
                Assert.AreEqual(first.ID, acked.ID);

                // a message whose handler threw is not acknowledged, so it comes again
                server.Send(new Message(new Order { Number = 8 }));
                Assert.IsTrue(atClient.TryTake(out polled, 5000));
                Assert.AreEqual(8, ((Order)polled.Data).Number);
                // Order 8 reached atClient only on its second delivery, since the first call threw
                // before Add.
                Assert.IsTrue(failed);
            }
            finally
            {
                client.Dispose();
                listener.Close();
            }
        }
    }
}
