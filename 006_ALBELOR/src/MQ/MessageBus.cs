using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ALBELOR.MQ
{
    public class MessageBus : IMessageBus
    {
        public static MessageBus Instance;

        private Dictionary<Type, List<ISubscription>> Subscriptions = new Dictionary<Type, List<ISubscription>>();

        private static Action<object>[] EmptySubscribers = new Action<object>[] { };

        private object LockObject = new object();

        /// <summary>
        /// Returns null rather than an empty list when the type was never subscribed; callers check
        /// for it.
        /// </summary>
        private List<ISubscription> SubscriptionsOfType(Type type) => Subscriptions.TryGetValue(type, out var subscriptions) ? subscriptions : null;

        static MessageBus()
        {
            Instance = new MessageBus();
        }

        public void Unsubscribe(ISubscription subscription)
        {
            lock (LockObject)
            {
                var subscriptions = SubscriptionsOfType(subscription.MessageType);

                if (subscriptions != null)
                    subscriptions.Remove(subscription);
            }
        }

        /// <summary>
        /// Wraps a typed handler so all handlers share one shape; a message of another type throws
        /// InvalidCastException inside the handler call.
        /// </summary>
        private static Action<object> ToObjectAction<T>(Action<T> action)
            => new Action<object>(o => action((T)o));

        public ISubscription Subscribe<T>(Action<T> subscriber)
        {
            var subscription = new Subscription { Bus = this, MessageType = typeof(T), Action = ToObjectAction(subscriber) };
            Subscribe(subscription);
            return subscription;
        }

        public ISubscription Subscribe(Type messageType, Action<object> action)
        {
            var subscription = new Subscription { Bus = this, MessageType = messageType, Action = action };
            Subscribe(subscription);
            return subscription;
        }

        private void Subscribe(Subscription subscription)
        {
            lock (LockObject)
            {
                var subscriptions = SubscriptionsOfType(subscription.MessageType);

                if (subscriptions == null)
                {
                    subscriptions = new List<ISubscription>();
                    Subscriptions.Add(subscription.MessageType, subscriptions);
                }

                subscriptions.Add(subscription);
            }
        }

        /// <summary>
        /// Copies the actions into a new array under the lock, so handlers may subscribe or
        /// unsubscribe during delivery without corrupting the iteration.
        /// </summary>
        private Action<object>[] GetSubscribers(Type type)
        {
            lock (LockObject)
            {
                var list = SubscriptionsOfType(type);
                // The shared empty array avoids allocating when no one listens; it must never be
                // written to.
                return list == null ? EmptySubscribers : list.Select(s => s.Action).ToArray();
            }
        }

        /// <summary>
        /// Issue a command on the bus to be responded by a command handler.
        /// There can be only one command handler for each type of command.
        /// </summary>
        public void Send<T>(T command)
        {
            var type = typeof(T);
            // A command sent as ICommand (e.g. from a CommandAction) goes to the handler of its
            // runtime type, as Publish does for IMessage.
            if (type == typeof(ICommand))
                type = command.GetType();
            var subscribers = GetSubscribers(type);
            var count = subscribers.Length;

            // Commands require exactly one handler: zero or two or more both throw before any
            // handler runs.
            if (count == 0) throw new Exception($"no receiver for command {typeof(T)}");

            if (count > 1) throw new Exception($"more than one handler for command {typeof(T)}");

            // Runs outside the lock, and a handler's exception reaches the caller, unlike Publish.
            subscribers[0](command);
        }

        /// <summary>
        /// Publish a message on the bus.
        /// Each subscriber for the message type will receive the message.
        /// There may be zero, one or more subscribers.
        /// A message published as IMessage is delivered to the subscribers of its runtime type.
        /// </summary>
        public void Publish<T>(T message)
        {
            var type = typeof(T);
            // Only a static type of exactly IMessage is widened; other interfaces or base types
            // match handlers of the declared type alone.
            if (type == typeof(IMessage))
                type = message.GetType();
            var subscribers = GetSubscribers(type);
            foreach (var subscriber in subscribers)
            {
                // One failing subscriber is logged and skipped so the rest still receive the
                // message.
                try
                {
                    subscriber(message);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"error publishing event to subscriber for {typeof(T)}: {ex.Message}");
                }
            }
        }
    }
}
