using System.Collections.Concurrent;
using ALBELOR.Messaging;
using NUnit.Framework;

namespace ALBELOR.Tests.Messaging
{
    public class FileQueueTests
    {
        public class Order
        {
            public int Number;
            public string Item;
        }

        public class Note
        {
            public string Text;
        }

        [Test]
        public void QueuedObjectsReachTheirSubscriberOrAPeekAndAreFiledAsDone()
        {
            var dir = Path.Combine(Path.GetTempPath(), "albelor-queue-" + Guid.NewGuid().ToString("N"));
            // Only the types given here are written by short name in the "$type" field.
            var serializer = new Serializer(typeof(Order), typeof(Note));
            var handled = new BlockingCollection<Order>();
            try
            {
                var order = new Message(new Order { Number = 1, Item = "tea" });
                // A 20 ms poll keeps the waits below short.
                using (var queue = new FileQueue(serializer, dir) { PollInterval = 20, DebugOutput = false })
                {
                    queue.SendMessage(order);
                    queue.Send(new Note { Text = "nobody listens" });
                    // known types are written by their short names
                    var files = Directory.GetFiles(Path.Combine(dir, "queue")).Select(File.ReadAllText).ToArray();
                    // Both sends lie as files in the queue folder before anyone subscribes.
                    Assert.AreEqual(2, files.Length);
                    Assert.IsTrue(files.Any(f => f.Contains("\"$type\": \"Order\"")));

                    queue.Subscribe<Order>(o => { handled.Add(o); return true; });
                    Assert.IsTrue(handled.TryTake(out var got, 5000));
                    Assert.AreEqual("tea", got.Item);
                    // Waits up to 5 seconds for the queue folder to empty before disposing,
                    // without asserting. The second queue checks what was filed.
                    var until = DateTime.UtcNow.AddSeconds(5);
                    while (Directory.GetFiles(Path.Combine(dir, "queue")).Length > 0 && DateTime.UtcNow < until)
                        Thread.Sleep(20);
                }
                // A new queue on the same folder reads what the first one filed.
                using (var queue = new FileQueue(serializer, dir) { PeekInterval = 20, DebugOutput = false })
                {
                    // Asking from the first message's creation time returns both messages sent
                    // above.
                    var done = queue.GetMessages(order.Created).ToList();
                    Assert.AreEqual(2, done.Count);
                    Assert.AreEqual(1, ((Order)done.Single(m => m.ID == order.ID).Data).Number);

                    var next = new Message(new Order { Number = 2 });
                    queue.SendMessage(next);
                    // Peek hands out the newly sent message without a subscriber. Acknowledging it
                    // removes its file.
                    var peeked = queue.Peek();
                    Assert.AreEqual(next.ID, peeked.ID);
                    queue.Acknowledge(new MessageAck(peeked));
                    Assert.IsEmpty(Directory.GetFiles(Path.Combine(dir, "queue")));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Test]
        public void AnUnreadableFileDoesNotStopTheQueue()
        {
            var dir = Path.Combine(Path.GetTempPath(), "albelor-queue-" + Guid.NewGuid().ToString("N"));
            var handled = new BlockingCollection<Order>();
            try
            {
                using (var queue = new FileQueue(new Serializer(typeof(Order)), dir) { PollInterval = 20, DebugOutput = false })
                {
                    // The broken file is written before the order is sent. Peek still returns the
                    // order, and the subscriber still receives it.
                    File.WriteAllText(Path.Combine(dir, "queue", "broken.json"), "{ not json");
                    queue.Send(new Order { Number = 3, Item = "milk" });
                    Assert.AreEqual(3, ((Order)queue.Peek().Data).Number);
                    queue.Subscribe<Order>(o => { handled.Add(o); return true; });
                    Assert.IsTrue(handled.TryTake(out var got, 5000));
                    Assert.AreEqual("milk", got.Item);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
