using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Print.Shared.Common.Generics;
using Print.Shared.Common.Processes;
using Print.Shared.Config;
using Print.Shared.Services.Bus;
using Print.Shared.Threading;
using Print.UI.Core.Utils;
using Print.UI.Services.Bus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Print.Tests
{
  public class ConfigTests
  {
    [Fact]
    public void DevConfigRoundTripsThroughItsXmlFileAndAMissingFileLoadsNothing()
    {
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
      var saved = new DevConfigImpl { Enabled = true, ProtoApiUrl = "http://127.0.0.1:1/api", UpdateApiUrl = "u" };
      Assert.True(saved.SaveTo(path));
      Assert.Contains("<PrintApplicationConfiguration", File.ReadAllText(path));

      var loaded = new DevConfigImpl();
      Assert.True(loaded.LoadFrom(path));
      Assert.True(loaded.Enabled);
      Assert.Equal("http://127.0.0.1:1/api", loaded.ProtoApiUrl);
      Assert.Equal("u", loaded.UpdateApiUrl);

      File.Delete(path);
      Assert.False(new DevConfigImpl().LoadFrom(path));
    }

    [Fact]
    public void SingletonTakesTheFactoryOfTheStaticConstructor()
    {
      Assert.Same(DevConfig.Instance, Singleton<DevConfig>.Instance);
      Assert.Equal("PrintApplicationConfiguration", Singleton<DevConfig>.Instance.Default.RootName);
    }

    [Fact]
    public void CredentialsNeedAccountOfficeAndPasswordUnlessCashier()
    {
      var config = new AppConfigImpl { AccountId = 1, OfficeId = 2 };
      Assert.False(config.HasCredentials());
      config.Password = "p";
      Assert.True(config.HasCredentials());
      config.OfficeId = 0;
      Assert.False(config.HasCredentials());
      config = new AppConfigImpl { AccountId = 1, OfficeId = 2, UseCashierSettings = true };
      Assert.True(config.HasCredentials());
    }

    [Fact]
    public void ParamsAreBuiltFromAppConfig()
    {
      var config = AppConfig.Instance.Default;
      config.AccountId = 7; config.OfficeId = 8; config.Password = "pw";
      var slips = ParamsConstructor.GetSlipsParams(42);
      Assert.Equal(new object[] { 7, 8, "pw", 42UL }, new object[] { slips.AccountId, slips.OfficeId, slips.Password, slips.Timestamp });
      var login = ParamsConstructor.GetLoginParams(true);
      Assert.Equal(new object[] { 7, 8, "pw", true }, new object[] { login.AccountId, login.OfficeId, login.Password, login.WithDelay });
    }
  }

  public class BusAndTimerTests
  {
    [Fact]
    public void BusDeliversByTypeOnThePublishersThreadUntilUnsubscribed()
    {
      var bus = new BusServiceImpl();
      int exits = 0, settings = 0, thread = 0;
      var token = bus.Subscribe<ExitApplicationEvent>(e => { exits++; thread = Thread.CurrentThread.ManagedThreadId; });
      var other = bus.Subscribe<ShowSettingsEvent>(e => settings++);
      bus.Publish(new ExitApplicationEvent(this));
      Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
      bus.Unsubscribe(token);
      bus.Unsubscribe<ShowSettingsEvent>(other);
      bus.Publish(new ExitApplicationEvent(this));
      bus.Publish(new ShowSettingsEvent(this));
      Assert.Equal(1, exits);
      Assert.Equal(0, settings);

      bus.Subscribe<ExitApplicationEvent>(e => { throw new InvalidOperationException("handler"); });
      Assert.Throws<InvalidOperationException>(() => bus.Publish(new ExitApplicationEvent(this)));
    }

    [Fact]
    public void TimerTicksWhileRunningAndTakesANewInterval()
    {
      var timer = new ThreadPoolTimer("test") { Interval = 5000 };
      int ticks = 0;
      timer.OnElapsed += (s, e) => Interlocked.Increment(ref ticks);
      timer.Start();
      Assert.True(timer.IsRunning);
      Thread.Sleep(300);
      Assert.Equal(0, ticks);
      timer.Interval = 20;
      Thread.Sleep(500);
      Assert.True(ticks >= 3);
      timer.Stop();
      Assert.False(timer.IsRunning);
      var stopped = ticks;
      Thread.Sleep(200);
      Assert.Equal(stopped, ticks);
    }
  }

  public class ProcessControlTests
  {
    [Fact]
    public void RunGivesTheExitCodeAndAMissingProgramGivesMinusOne()
    {
      Assert.Equal(3, ProcessControl.CreateNoWindowProcess("/bin/sh", "-c \"exit 3\""));
      Assert.Equal(-1, ProcessControl.RunProcessAndWait("/no/such/program"));
    }

    [Fact]
    public void AProcessIsFoundAndKilledByName()
    {
      var name = "prsleep" + new Random().Next(1000, 9999);
      var path = Path.Combine(Path.GetTempPath(), name);
      File.Copy("/bin/sleep", path, true);
      ProcessControl.CreateNoWindowProcess("/bin/chmod", "+x " + path);
      var pid = ProcessControl.RunProcess(path, "30");
      Assert.True(pid > 0);
      Assert.True(ProcessControl.IsProcessExists(name));
      ProcessControl.KillProcess(name);
      Assert.True(Process.GetProcessById(pid).WaitForExit(5000));
      Assert.False(ProcessControl.IsProcessExists(name));
    }
  }
}
