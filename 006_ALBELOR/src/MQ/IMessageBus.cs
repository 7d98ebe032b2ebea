using System;

namespace ALBELOR.MQ
{
    /// <summary>
    /// Interface for the message bus
    /// </summary>
    public interface IMessageBus
    {
        /// <summary>
        /// Subscribe an observer to be notified of a message of a specific type
        /// </summary>
        ISubscription Subscribe<T>(Action<T> subscriber);

        /// <summary>
        /// Publish a message to all subscribers of the message type
        /// </summary>
        void Publish<T>(T message);

        /// <summary>
        /// Publish a command that must have an execution handler.
        /// Allows only 1 handler to be subscribed.
        /// Throws an exception if there is no handler or more than one.
        /// </summary>
        void Send<T>(T command);

        /// <summary>
        /// Untyped form; the action receives the message as object and must cast it itself.
        /// </summary>
        ISubscription Subscribe(Type messageType, Action<object> action);

        /// <summary>
        /// Unknown subscriptions are ignored; a subscription with a null MessageType throws.
        /// </summary>
        void Unsubscribe(ISubscription subscription);
    }
}
