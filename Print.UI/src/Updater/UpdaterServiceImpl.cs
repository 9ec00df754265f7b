/*
 * Drives the update cycle. After login a check runs at once and then on a pool timer every
 * TimeoutCheckerMin minutes, and each check only asks the remote service for updates. The answers
 * come back over the bus. UpdatesReceivedEvent records the remote version and, when it is newer,
 * requests the package. UpdatesDataReceivedEvent hands the package to the local service at once
 * for UpdateType.Now or when the user agrees; otherwise it marks the package to be handed over
 * when ExitApplicationEvent arrives. The bus subscriptions live from onStart to onStop.
 */
using System;
using Print.Shared.Common.Injection;
using Print.Shared.Config;
using Print.Shared.Log;
using Print.Shared.Services.Bus;
using Print.Shared.Threading;
using Print.UI.Resource;
using Print.UI.Services.Bus;
using Print.UI.Services.Bus.NetworkEvents;
using Print.UI.Services.Local;
using Print.UI.Services.Remote;
using Print.UI.Services.Shell;

namespace Print.UI.Services.Updater
{
  /// <summary>
  /// Checks for updates while logged in, fetches a newer package and hands it to the local service.
  /// </summary>
  public sealed class UpdaterServiceImpl : BaseClientService<UpdaterServiceImpl>, IUpdaterService
  {
    #region Private members
    private readonly ThreadPoolTimer mTimer = new ThreadPoolTimer("Updater");
    private ISubscriptionToken mUpdatesToken;
    private ISubscriptionToken mUpdatesDataToken;
    private ISubscriptionToken mExitToken;
    /// <summary>
    /// Set when the user declines the prompt; onExitApplication hands the package over only while
    /// it is set, and handOver clears it.
    /// </summary>
    private bool mHandOverOnExit;
    #endregion

    public UpdaterServiceImpl()
    {
      TimeoutCheckerMin = 60;
      LocalVersion = typeof(UpdaterServiceImpl).Assembly.GetName().Version;
      mTimer.OnElapsed += (sender, e) => check();
    }

    public int TimeoutCheckerMin { get; set; }
    public bool HasSomeUpdatesAvailable { get; private set; }
    public DateTime LastCheckTime { get; private set; }
    public Version LocalVersion { get; private set; }
    public Version RemoteVersion { get; private set; }
    public string RemotePath { get; private set; }

    /// <summary>
    /// Checks at once, then every TimeoutCheckerMin minutes.
    /// </summary>
    public void OnLogin()
    {
      mTimer.Stop();
      // The timer is stopped first so that a second login restarts the period instead of
      // continuing the old one; for example, 60 minutes gives 3,600,000 ms.
      mTimer.Interval = TimeSpan.FromMinutes(TimeoutCheckerMin).TotalMilliseconds;
      mTimer.Start();
      ThreadExecutor.ExecuteOnPool(check);
    }

    public void OnLogout()
    {
      mTimer.Stop();
    }

    protected override void onStart()
    {
      base.onStart();
      mUpdatesToken = BusService.Subscribe<UpdatesReceivedEvent>(onUpdatesReceived);
      mUpdatesDataToken = BusService.Subscribe<UpdatesDataReceivedEvent>(onUpdatesDataReceived);
      mExitToken = BusService.Subscribe<ExitApplicationEvent>(onExitApplication);
    }

    protected override void onStop()
    {
      base.onStop();
      mTimer.Stop();
      BusService.Unsubscribe(mUpdatesToken);
      BusService.Unsubscribe(mUpdatesDataToken);
      BusService.Unsubscribe(mExitToken);
    }

    private void check()
    {
      Logger.Instance.Info("Check updates for version", LocalVersion);
      CompositionRoot.Get<IRemoteService>().BeginGetUpdates(LocalVersion);
    }

    private void onUpdatesReceived(UpdatesReceivedEvent ev)
    {
      // The time is stamped before the success test, so a failed answer still counts as a check;
      // UpdateForm reads a default stamp as the service being unavailable.
      LastCheckTime = DateTime.Now;
      if (!ev.IsSuccess)
        return;

      RemoteVersion = ev.RemoteVersion;
      RemotePath = ev.RemotePath;
      // Version compares component by component as numbers, so 1.2.10 counts as newer than 1.2.9.
      HasSomeUpdatesAvailable = RemoteVersion > LocalVersion;
      Logger.Instance.Info("Remote version", RemoteVersion, "local version", LocalVersion, "newer", HasSomeUpdatesAvailable);
      if (HasSomeUpdatesAvailable)
        ThreadExecutor.ExecuteOnPool(() => CompositionRoot.Get<IRemoteService>().BeginGetUpdatesData(
          ev.LocalVersion, ev.RemoteVersion, ev.RemotePath, ev.UpdateType));
    }

    private void onUpdatesDataReceived(UpdatesDataReceivedEvent ev)
    {
      if (!ev.IsSuccess)
        return;

      // For UpdateType.Now, which UpdateForm's Accept uses, the dialog is skipped and the package
      // goes straight to the local service.
      if (ev.UpdateType == UpdateType.Now || CompositionRoot.Get<IShellService>().ShowWarningYesNo(
            string.Format(Strings.UpdaterMessageNewVersionText, ev.RemoteVersion, ev.LocalVersion),
            Strings.UpdaterMessageNewVersionTitle))
        handOver();
      else
        mHandOverOnExit = true;
    }

    private void onExitApplication(ExitApplicationEvent ev)
    {
      if (mHandOverOnExit)
        handOver();
    }

    private void handOver()
    {
      mHandOverOnExit = false;
      Logger.Instance.Info("Hand the update package to the local service");
      CompositionRoot.Get<ILocalService>().OnUpdatesReceived(StaticConfig.UpdatePackedPath);
    }
  }
}
