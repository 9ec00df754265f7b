/*
 * In-process event bus. Subscribe wraps a typed handler and returns the subscription itself as its
 * token. Publish copies the matching subscriptions under the lock and calls them outside it, so a
 * handler may subscribe or unsubscribe without deadlock. Start and Stop only change IsRunning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Print.Shared.Services.Bus.Events;

namespace Print.Shared.Services.Bus
{
    /// <summary>
    /// Delivers each event synchronously, on the publisher's thread, to the handlers of its type.
    /// </summary>
    public sealed class BusServiceImpl : IBusService
    {
        private sealed class Subscription : ISubscriptionToken
        {
            public Type EventType;
            public Action<BaseEvent> Handler;
        }

        private readonly object mLock = new object();
        private readonly List<Subscription> mSubscriptions = new List<Subscription>();

        public bool IsRunning { get; private set; }

        public void Start() { IsRunning = true; }
        public void Stop() { IsRunning = false; }

        public void Publish(BaseEvent ev)
        {
            List<Subscription> targets;
            lock (mLock)
                targets = mSubscriptions.Where(s => s.EventType.IsInstanceOfType(ev)).ToList();
            foreach (var subscription in targets)
                subscription.Handler(ev);
        }

        public ISubscriptionToken Subscribe<T>(Action<T> handler) where T : BaseEvent
        {
            // The cast cannot fail, since Publish passes only events that are instances of T.
            var subscription = new Subscription { EventType = typeof(T), Handler = ev => handler((T)ev) };
            lock (mLock)
                mSubscriptions.Add(subscription);
            return subscription;
        }

        public void Unsubscribe(ISubscriptionToken token)
        {
            lock (mLock)
                mSubscriptions.Remove(token as Subscription);
        }

        public void Unsubscribe<T>(ISubscriptionToken token) where T : BaseEvent
        {
            Unsubscribe(token);
        }
    }
}
