/*
 * Main parses the command line, loads both configs, then runs Register, Join and Start in that
 * order: factories go into CompositionRoot, bus handlers are subscribed, and the services start
 * before the message loop. Login results drive the updater and the card readers. Card events are
 * forwarded to the remote service. The exit event stops the services in reverse order and ends the
 * loop.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Print.Shared.Common.Injection;
using Print.Shared.Common.Service;
using Print.Shared.Config;
using Print.Shared.Log;
using Print.Shared.Services.Bus;
using Print.Shared.Threading;
using Print.UI.Core;
using Print.UI.Core.Utils;
using Print.UI.Services.AuthDevice;
using Print.UI.Services.Bus;
using Print.UI.Services.Cashier;
using Print.UI.Services.Local;
using Print.UI.Services.Polling;
using Print.UI.Services.PrintDevice;
using Print.UI.Services.Remote;
using Print.UI.Services.Remote.RemoteParams;
using Print.UI.Services.Shell;
using Print.UI.Services.Storage;
using Print.UI.Services.Updater;

namespace Print.UI
{
  /// <summary>
  /// The start: loads the configs, registers, joins and starts every service and runs the tray.
  /// </summary>
  public static class Program
  {
    private static readonly TimeSpan PollingTimeout = TimeSpan.FromSeconds(5);

    [STAThread]
    public static void Main(string[] args)
    {
      StaticConfig.ParseCommandLine(args);
      // Each config is loaded from its path; when loading fails, the current values are saved
      // there instead.
      loadConfig(AppConfig.Instance.Default.LoadFrom, AppConfig.Instance.Default.SaveTo, StaticConfig.AppConfigPath);
      loadConfig(DevConfig.Instance.Default.LoadFrom, DevConfig.Instance.Default.SaveTo, StaticConfig.DevConfigPath);

      Register();
      Join();
      Start();
      // Blocks until Application.Exit, which onExitApplication calls after stopping the services.
      Application.Run();

      // Lets the pool hand the last messages to the local service.
      ThreadExecutor.Sleep(TimeSpan.FromSeconds(1));
      Logger.Instance.Info("Application exited");
    }

    private static void loadConfig(Func<string, bool> load, Func<string, bool> save, string path)
    {
      if (!load(path))
        save(path);
    }

    /// <summary>
    /// Every service in the order it starts, the bus first.
    /// </summary>
    private static IService[] services()
    {
      // Start walks this array forward and onExitApplication walks it backward, so each service is
      // stopped before every service that started ahead of it.
      return new IService[]
      {
        CompositionRoot.Get<IBusService>(), CompositionRoot.Get<IRemoteService>(),
        CompositionRoot.Get<IStorageService>(), CompositionRoot.Get<IPrintDeviceService>(),
        CompositionRoot.Get<IPollingService>(), CompositionRoot.Get<ICashierService>(),
        CompositionRoot.Get<IAuthDeviceService>(), CompositionRoot.Get<ILocalService>(),
        CompositionRoot.Get<IUpdaterService>(), CompositionRoot.Get<IShellService>()
      };
    }

    public static void Register()
    {
      // Register must run before Join and Start, which look these services up.
      CompositionRoot.Register<IBusService>(() => new BusServiceImpl());
      CompositionRoot.Register<IRemoteService>(() => new RemoteServiceImpl());
      CompositionRoot.Register<IStorageService>(() => new StorageServiceImpl { DatabasePath = StaticConfig.DatabasePath });
      CompositionRoot.Register<IPrintDeviceService>(() => new PrintDeviceServiceImpl());
      CompositionRoot.Register<IPollingService>(() => new PollingServiceImpl());
      CompositionRoot.Register<ICashierService>(() => new CashierServiceImpl());
      CompositionRoot.Register<IAuthDeviceService>(() => new AuthDeviceServiceImpl());
      CompositionRoot.Register<ILocalService>(() => new LocalServiceImpl());
      CompositionRoot.Register<IUpdaterService>(() => new UpdaterServiceImpl());
      CompositionRoot.Register<IShellService>(() => new ShellServiceImpl());
    }

    public static void Join()
    {
      var bus = CompositionRoot.Get<IBusService>();
      // The handlers are in place before Start, whose login can publish LoginStateChangedEvent.
      bus.Subscribe<LoginStateChangedEvent>(onLoginStateChanged);
      bus.Subscribe<CardReceivedEvent>(onCardReceived);
      bus.Subscribe<ExitApplicationEvent>(onExitApplication);
    }

    public static void Start()
    {
      var shell = CompositionRoot.Get<IShellService>();
      // Before the shell has started, this only stores the state, because updateTrayText returns
      // until the tray exists.
      shell.State = UIApplicationState.Starting;
      foreach (var service in services())
        service.Start();
      // Slips are reset only after the storage service has started.
      CompositionRoot.Get<IStorageService>().ResetSlips();

      var polling = CompositionRoot.Get<IPollingService>();
      polling.Timeout = PollingTimeout;
      polling.Enabled = true;

      var config = AppConfig.Instance.Default;
      // Cashier mode takes precedence: when it is on, no login is sent even if credentials are
      // stored.
      if (config.UseCashierSettings)
        CompositionRoot.Get<ICashierService>().IsEnabled = true;
      else if (config.HasCredentials())
        CompositionRoot.Get<IRemoteService>().Login(ParamsConstructor.GetLoginParams(false));

      // Written synchronously, so the pid has been sent before the tray shows Running.
      CompositionRoot.Get<ILocalService>().OnAppStarted(Process.GetCurrentProcess().Id);
      shell.State = UIApplicationState.Running;
    }

    private static void onLoginStateChanged(LoginStateChangedEvent ev)
    {
      var updater = CompositionRoot.Get<IUpdaterService>();
      var authDevices = CompositionRoot.Get<IAuthDeviceService>();
      // The config is saved only on a successful login; a failed login or a logout calls OnLogout
      // on the updater.
      if (ev.IsSuccess && ev.IsLoginnedIn)
      {
        var config = AppConfig.Instance.Default;
        config.AccountId = ev.AccountId;
        config.OfficeId = ev.OfficeId;
        config.Session = ev.Session;
        config.TimeStamp = ev.TimeStamp;
        // For a uuid login the stored password is left unchanged.
        if (!ev.WithUuid)
          config.Password = ev.Password;
        config.SaveTo(StaticConfig.AppConfigPath);
        updater.OnLogin();
      }
      else
      {
        updater.OnLogout();
      }

      // This branch tests only IsLoginnedIn and IsCardEnabled, not IsSuccess: with both set, every
      // device found is connected; otherwise the readers are disabled and disconnected.
      if (ev.IsLoginnedIn && ev.IsCardEnabled)
      {
        authDevices.Enabled = true;
        authDevices.ScanDevices();
        // ToList takes a copy, so the loop does not enumerate Devices while
        // ConnectAuthorizationDevice runs.
        foreach (var device in authDevices.Devices.ToList())
          authDevices.ConnectAuthorizationDevice(device);
      }
      else
      {
        authDevices.Enabled = false;
        authDevices.DisconnectAuthorizationDevices();
      }
    }

    private static void onCardReceived(CardReceivedEvent ev)
    {
      var config = AppConfig.Instance.Default;
      // Credentials are read from the config at the moment the card event arrives.
      CompositionRoot.Get<IRemoteService>().BeginCardEvent(
        new CardEventParams(config.AccountId, config.Password, config.OfficeId, ev.IsInserted, ev.Data));
    }

    private static void onExitApplication(ExitApplicationEvent ev)
    {
      // Sent before the services, the local one included, are stopped below; the write itself runs
      // on the pool.
      CompositionRoot.Get<ILocalService>().OnAppExited();
      CompositionRoot.Get<IShellService>().State = UIApplicationState.Stopped;
      foreach (var service in services().Reverse())
        service.Stop();
      Application.Exit();
    }
  }
}
