/*
 * Settable subscription record; MessageBus files and later removes it under its MessageType key.
 */
using System;

namespace ALBELOR.MQ
{
    public class Subscription : ISubscription
    {
        public IMessageBus Bus { get; set; }

        public Type MessageType { get; set; }

        public Action<object> Action { get; set; }
    }
}
