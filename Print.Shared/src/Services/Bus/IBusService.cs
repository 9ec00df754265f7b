/*
 * Contract of the event bus: publish events, subscribe handlers by event type, and end a
 * subscription with its token.
 */
using System;
using Print.Shared.Common.Service;
using Print.Shared.Services.Bus.Events;

namespace Print.Shared.Services.Bus
{
    public interface IBusService : IService
    {
        void Publish(BaseEvent ev);
        ISubscriptionToken Subscribe<T>(Action<T> handler) where T : BaseEvent;
        void Unsubscribe(ISubscriptionToken token);
        void Unsubscribe<T>(ISubscriptionToken token) where T : BaseEvent;
    }
}
