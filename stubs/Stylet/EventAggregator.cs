// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Stylet
{
    /// <summary>Marks a class that receives messages from an IEventAggregator.</summary>
    public interface IHandle
    {
    }

    public interface IHandle<in TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(IHandle handler);

        void Unsubscribe(IHandle handler);

        void Publish(object message);
    }

    /// <summary>
    /// Delivers each published message, on the publisher's thread, to every subscriber that implements
    /// IHandle&lt;T&gt; for a T the message is assignable to. Subscribers are held strongly.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly object sync = new object();
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public void Subscribe(IHandle handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }
            lock (sync)
            {
                if (subscriptions.All(s => !ReferenceEquals(s.Handler, handler)))
                {
                    subscriptions.Add(new Subscription(handler));
                }
            }
        }

        public void Unsubscribe(IHandle handler)
        {
            lock (sync)
            {
                subscriptions.RemoveAll(s => ReferenceEquals(s.Handler, handler));
            }
        }

        public void Publish(object message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            Subscription[] snapshot;
            lock (sync)
            {
                snapshot = subscriptions.ToArray();
            }
            foreach (Subscription subscription in snapshot)
            {
                foreach (KeyValuePair<Type, MethodInfo> handle in subscription.Handles)
                {
                    if (!handle.Key.IsInstanceOfType(message))
                    {
                        continue;
                    }
                    // A handler unsubscribed by an earlier delivery of this message no longer receives it.
                    lock (sync)
                    {
                        if (!subscriptions.Contains(subscription))
                        {
                            break;
                        }
                    }
                    handle.Value.Invoke(subscription.Handler, BindingFlags.DoNotWrapExceptions, null, new[] { message }, null);
                }
            }
        }

        private sealed class Subscription
        {
            public Subscription(IHandle handler)
            {
                Handler = handler;
                Handles = handler.GetType().GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>))
                    .Select(i => new KeyValuePair<Type, MethodInfo>(i.GetGenericArguments()[0], i.GetMethod("Handle")))
                    .ToArray();
            }

            public IHandle Handler { get; }

            public KeyValuePair<Type, MethodInfo>[] Handles { get; }
        }
    }
}
