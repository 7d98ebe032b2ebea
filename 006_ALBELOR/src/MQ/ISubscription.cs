/*
 * Records one bus registration: its owning bus, the message type matched, and the untyped
 * callback.
 */
using System;

namespace ALBELOR.MQ
{
    public interface ISubscription
    {
        IMessageBus Bus { get; }

        Type MessageType { get; }

        Action<object> Action { get; }
    }
}
