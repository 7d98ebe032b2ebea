using System;
using System.Collections.Generic;
using ALBELOR.MQ;
using NUnit.Framework;

namespace ALBELOR.Tests.MQ
{
    [TestFixture]
    public class MessageBusTests
    {
        class Saved : IMessage
        {
            public string Name;
        }

        class Save : ICommand
        {
            public string Name;
        }

        [Test]
        public void PublishReachesAllSubscribersSendExactlyOneHandler()
        {
            var bus = new MessageBus();
            var seen = new List<string>();
            bus.Subscribe<Saved>(m => seen.Add("a " + m.Name));
            var second = bus.Subscribe<Saved>(m => seen.Add("b " + m.Name));
            // A throwing subscriber neither stops the others nor makes Publish throw.
            bus.Subscribe<Saved>(m => throw new Exception("failing subscriber"));

            // Published with the static type IMessage, yet it still reaches the Saved subscribers.
            bus.Publish<IMessage>(new Saved { Name = "x" });
            bus.Unsubscribe(second);
            bus.Publish(new Saved { Name = "y" });

            // Handlers run in subscription order; the unsubscribed one misses "y".
            Assert.AreEqual(new[] { "a x", "b x", "a y" }, seen);

            // Send with no handler throws.
            Assert.Throws<Exception>(() => bus.Send(new Save { Name = "none" }));
            bus.Subscribe<Save>(c => seen.Add("save " + c.Name));
            bus.Send<ICommand>(new Save { Name = "z" });
            Assert.AreEqual("save z", seen[3]);
            bus.Subscribe<Save>(c => seen.Add("other " + c.Name));
            // With two handlers Send throws and runs neither, so the count stays at 4.
            var ex = Assert.Throws<Exception>(() => bus.Send(new Save { Name = "two" }));
            StringAssert.Contains("more than one handler", ex.Message);
            Assert.AreEqual(4, seen.Count);
        }
    }
}
