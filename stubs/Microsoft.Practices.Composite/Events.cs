// Stand-in for the Composite WPF v2 event aggregator (Microsoft.Practices.Composite.Events and
// .Presentation.Events), written from the project's calls: subscribe, publish, unsubscribe, thread options, filters.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase;
    }

    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>
    {
        private readonly Guid _token = Guid.NewGuid();
        public bool Equals(SubscriptionToken other) { return other != null && _token == other._token; }
        public override bool Equals(object obj) { return Equals(obj as SubscriptionToken); }
        public override int GetHashCode() { return _token.GetHashCode(); }
    }

    public abstract class EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<object>>> _subscriptions = new List<KeyValuePair<SubscriptionToken, Action<object>>>();

        /// <summary>The context of the thread that created the event; UIThread subscribers run there.</summary>
        internal SynchronizationContext UIContext { get; set; }

        protected SubscriptionToken InternalSubscribe(Action<object> invoker)
        {
            var token = new SubscriptionToken();
            lock (_subscriptions)
            {
                _subscriptions.Add(new KeyValuePair<SubscriptionToken, Action<object>>(token, invoker));
            }
            return token;
        }

        protected void InternalPublish(object payload)
        {
            List<Action<object>> invokers;
            lock (_subscriptions)
            {
                invokers = _subscriptions.ConvertAll(s => s.Value);
            }
            foreach (var invoker in invokers)
            {
                invoker(payload);
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Key.Equals(token));
            }
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                return _subscriptions.Exists(s => s.Key.Equals(token));
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = Activator.CreateInstance<TEventType>();
                    existing.UIContext = _uiContext;
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly Dictionary<Action<TPayload>, SubscriptionToken> _actions = new Dictionary<Action<TPayload>, SubscriptionToken>();

        public SubscriptionToken Subscribe(Action<TPayload> action) { return Subscribe(action, ThreadOption.PublisherThread); }
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) { return Subscribe(action, threadOption, false); }
        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) { return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive); }
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) { return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null); }

        /// <summary>
        /// keepSubscriberReferenceAlive is ignored in this stub and the action is always held
        /// strongly; Prism holds it only weakly when the flag is false, so there a collected
        /// subscriber stops receiving events.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            SynchronizationContext uiContext = UIContext;
            SubscriptionToken token = InternalSubscribe(o =>
            {
                var payload = (TPayload)o;
                if (filter != null && !filter(payload))
                {
                    return;
                }
                switch (threadOption)
                {
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(_ => action(payload));
                        break;
                    case ThreadOption.UIThread:
                        if (uiContext != null && uiContext != SynchronizationContext.Current)
                        {
                            uiContext.Post(_ => action(payload), null);
                        }
                        else
                        {
                            action(payload);
                        }
                        break;
                    default:
                        action(payload);
                        break;
                }
            });
            lock (_actions)
            {
                // Subscribing the same action twice keeps only the newest token here, so
                // Unsubscribe(action) removes only that subscription and Contains(action) then
                // gives false while the older one still receives events; Prism checks its
                // subscription list instead.
                _actions[action] = token;
            }
            return token;
        }

        public virtual void Publish(TPayload payload) { InternalPublish(payload); }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            SubscriptionToken token;
            lock (_actions)
            {
                if (!_actions.TryGetValue(subscriber, out token))
                {
                    return;
                }
                _actions.Remove(subscriber);
            }
            Unsubscribe(token);
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (_actions)
            {
                // Unsubscribing by token leaves the action in this map, so Contains(action) still
                // gives true in this stub, unlike Prism.
                return _actions.ContainsKey(subscriber);
            }
        }
    }
}
