// Stand-in for Prism 8's Prism.Events (not served here): IEventAggregator, EventAggregator and PubSubEvent<T>.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// Hands out one instance of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : class, new();
    }

    /// <summary>
    /// Keeps the first instance made of each event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly ConcurrentDictionary<Type, object> _events = new ConcurrentDictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : class, new()
            => (TEventType)_events.GetOrAdd(typeof(TEventType), _ => new TEventType());
    }

    /// <summary>
    /// Event with a payload; subscribers are called on the publisher's thread, in the order they subscribed.
    /// </summary>
    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            ArgumentNullException.ThrowIfNull(action);
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }
}
