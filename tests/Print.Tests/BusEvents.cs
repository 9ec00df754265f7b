using System;
using System.Collections.Concurrent;
using Print.Shared.Common.Injection;
using Print.Shared.Services.Bus;
using Print.Shared.Services.Bus.Events;
using Xunit;

namespace Print.Tests
{
  internal static class BusEvents
  {
    /// <summary>Collects the events of type T on the registered bus; the function gives the next one, waiting for it.</summary>
    public static Func<T> Listen<T>(int timeoutMs) where T : BaseEvent
    {
      var queue = new BlockingCollection<T>();
      CompositionRoot.Get<IBusService>().Subscribe<T>(queue.Add);
      return () =>
      {
        T ev;
        Assert.True(queue.TryTake(out ev, timeoutMs), "no " + typeof(T).Name);
        return ev;
      };
    }
  }
}
