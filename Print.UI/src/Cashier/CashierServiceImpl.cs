/*
 * Polls the auth config file on a timer and turns changes in it into cashier login and logout
 * events on the bus. Each tick loads the config and compares it with what the service last saw,
 * which is whether a valid config existed and which UUID it had. A login is published when a valid
 * config first appears or its UUID changes, and a logout is published when a config that was valid
 * becomes invalid. Setting IsEnabled clears that remembered state, so the next valid tick
 * publishes a login again.
 */
using System;
using Print.Shared.Common.Generics;
using Print.Shared.Config.Auth;
using Print.Shared.Services.Bus;
using Print.Shared.Threading;
using Print.UI.Services.Bus;
using Print.UI.Services;

namespace Print.UI.Services.Cashier
{
  public sealed class CashierServiceImpl : BaseClientService<CashierServiceImpl>, ICashierService
  {
    private ThreadPoolTimer mTimer = new ThreadPoolTimer("CashierSettingsTimer");
    /// <summary>
    /// True once a valid config has been seen and until it becomes invalid. Only on that change
    /// from valid to invalid is a logout published.
    /// </summary>
    private bool mSettingsDoesExists = false;
    /// <summary>
    /// The UUID of the last login that was published. Repeated ticks with the same UUID publish
    /// nothing.
    /// </summary>
    private string mLastUuid = string.Empty;
    private bool mIsEnabled;
    public bool IsWaiting { get; set; }
    public bool IsEnabled
    {
      get { return mIsEnabled; }
      set
      {
        // Clearing the state means that turning the service on, or even setting the same value
        // again, makes the next valid config publish a fresh login.
        mIsEnabled = value;
        mSettingsDoesExists = false;
        IsWaiting = true;
        mLastUuid = string.Empty;
      }
    }

    /// <summary>
    /// Service start trigger
    /// </summary>
    protected override void onStart()
    {
      base.onStart();

      // The handler is attached before the timer starts, so no tick is missed.
      mTimer.OnElapsed += onTimer_OnElapsed;
      startSettingsMonitoringTimer(TimeSpan.FromMilliseconds(100));
    }

    /// <summary>
    /// Stop settings monitoring timer
    /// </summary>
    private void stopSettingsMonitoringTimer()
    {
      mTimer.Stop();
    }
    /// <summary>
    /// Execute settings monitoring timer
    /// </summary>
    /// <param name="interval">Time between execution.</param>
    private void startSettingsMonitoringTimer(TimeSpan interval)
    {
      // The timer is stopped before it is restarted, so the new interval applies to a fresh run.
      stopSettingsMonitoringTimer();

      mTimer.Interval = interval.TotalMilliseconds;
      mTimer.Start();
    }
    /// <summary>
    /// Service stop trigger
    /// </summary>
    protected override void onStop()
    {
      base.onStop();

      // The timer is stopped before the handler is removed.
      stopSettingsMonitoringTimer();
      mTimer.OnElapsed -= onTimer_OnElapsed;
    }

    private void publishCashierLoginStateChangedEvent(CashierLoginStateChangedEvent ev)
    {
      try
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Results about cashier login state received");
        Singleton<Shared.Log.Logger>.Instance.Info("Prepare for notification about cashier login state received");
        BusService.Publish(ev);
        Singleton<Shared.Log.Logger>.Instance.Info("Done");
      }
      catch (Exception e)
      {
        Singleton<Shared.Log.Logger>.Instance.Warn("Failed to notify about cashier login state received", e);
        // No process here.
      }
    }

    /// <summary>
    /// Trigger fired to check for settings file changes
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Object what contains event arguments.</param>
    private void onTimer_OnElapsed(object sender, TimerElapsedEventArgs e)
    {
      // While disabled, each tick returns before the config is read, and the remembered state
      // stays as it was.
      if (!IsEnabled)
        return;

      var cfg = AuthConfig.Load(Shared.Config.StaticConfig.AuthConfigPath);
      if (mSettingsDoesExists)
      {
        // A valid config that becomes invalid publishes one logout and returns the service to
        // waiting. Later invalid ticks go through the else branch below and publish nothing.
        if (!cfg.IsValid)
        {
          onLogout();

          mLastUuid = string.Empty;
          mSettingsDoesExists = false;
          IsWaiting = true;
        }
        else
        {
          IsWaiting = false;

          // A UUID change while the config stays valid publishes a second login without a logout
          // in between. For example, the UUIDs "A" then "B" publish login A and then login B.
          if (mLastUuid != cfg.Uuid)
          {
            mLastUuid = cfg.Uuid;
            onLogin(cfg);
          }
        }
      }
      else
      {
        // This is the first valid config since start, since the last invalid one, or since
        // IsEnabled was set, so a login is always published here.
        if (cfg.IsValid)
        {
          mSettingsDoesExists = true;
          IsWaiting = false;
          mLastUuid = cfg.Uuid;

          onLogin(cfg);
        }
        else
        {
          mLastUuid = string.Empty;
          mSettingsDoesExists = false;
          IsWaiting = true;
        }
      }
    }

    private void onLogout()
    {
      publishCashierLoginStateChangedEvent(new CashierLoginStateChangedEvent(this, false));
    }
    private void onLogin(AuthConfig config)
    {
      publishCashierLoginStateChangedEvent(new CashierLoginStateChangedEvent(this, true, config.Uuid));
    }
  }
}
