/*
 * Gives each client service a guarded Start and Stop, and repeated calls do nothing. IsRunning is
 * set before onStart and cleared only after onStop, so overrides see the service as running in
 * both.
 */
using Print.Shared.Common.Injection;
using Print.Shared.Common.Service;
using Print.Shared.Log;
using Print.Shared.Services.Bus;

namespace Print.UI.Services
{
  /// <summary>
  /// Start and stop of a client service, and the bus it publishes on.
  /// </summary>
  public abstract class BaseClientService<T> : IService where T : BaseClientService<T>
  {
    public bool IsRunning { get; private set; }

    protected IBusService BusService
    {
      // Looked up through CompositionRoot on each access rather than kept in a field.
      get { return CompositionRoot.Get<IBusService>(); }
    }

    public void Start()
    {
      if (IsRunning)
        return;

      IsRunning = true;
      onStart();
      Logger.Instance.Info("Service started", typeof(T).Name);
    }

    public void Stop()
    {
      if (!IsRunning)
        return;

      onStop();
      IsRunning = false;
      Logger.Instance.Info("Service stopped", typeof(T).Name);
    }

    protected virtual void onStart()
    {
    }

    protected virtual void onStop()
    {
    }
  }
}
