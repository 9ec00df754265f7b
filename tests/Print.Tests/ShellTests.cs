/*
 * Tests the shell service. The constructor runs once per test and starts the bus, remote and shell
 * services inside UiThread.Invoke, so the shell's controls belong to the shared message-loop
 * thread. Dispose stops the shell and the remote service through ExecOnUIHandle. The tests read
 * and drive forms through ExecOnUIHandle too, so controls are only touched from the thread that
 * owns them. They check which thread dispatched work runs on, how the settings login handles an
 * empty and a filled office id, and that the startup toggle adds and removes a Run registry value.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Print.Shared.Common.Injection;
using Print.Shared.Config;
using Print.Shared.Network.Models.Login;
using Print.Shared.Services.Bus;
using Print.Shared.Threading;
using Print.UI;
using Print.UI.Resource;
using Print.UI.Services.Bus;
using Print.UI.Services.Remote;
using Print.UI.Services.Shell;
using Xunit;

namespace Print.Tests
{
  /// <summary>
  /// Starts the bus, the remote service and the shell on the UI thread, as the start does.
  /// </summary>
  public class ShellTests : IDisposable
  {
    /// <summary>
    /// The same instance the constructor started, cast from the registered IShellService.
    /// </summary>
    private readonly ShellServiceImpl mShell;

    public ShellTests()
    {
      Program.Register();
      UiThread.Invoke(() =>
      {
        CompositionRoot.Get<IBusService>().Start();
        CompositionRoot.Get<IRemoteService>().Start();
        CompositionRoot.Get<IShellService>().Start();
      });
      mShell = (ShellServiceImpl)CompositionRoot.Get<IShellService>();
    }

    public void Dispose()
    {
      // Stop runs on the UI handle so the shell tears down its controls on their own thread; the
      // bus is left running.
      mShell.ExecOnUIHandle(() =>
      {
        mShell.Stop();
        CompositionRoot.Get<IRemoteService>().Stop();
      });
    }

    /// <summary>
    /// Single throws unless exactly one open form of type T exists, so this helper is also an
    /// assertion. It relies on ExecOnUIHandle having run the delegate before it returns, as the
    /// first test checks.
    /// </summary>
    private T form<T>() where T : Form
    {
      T result = null;
      mShell.ExecOnUIHandle(() => result = Application.OpenForms.OfType<T>().Single());
      return result;
    }

    [Fact]
    public void ExecOnUIHandleAndThreadExecutorRunOnTheUIThread()
    {
      int ran = 0, posted = 0;
      mShell.ExecOnUIHandle(() => ran = Thread.CurrentThread.ManagedThreadId);
      var done = new ManualResetEventSlim();
      // ThreadExecutor is not assumed to be synchronous, so the event gives it up to 5000 ms to
      // run.
      ThreadExecutor.ExecuteOnUIThread(() => { posted = Thread.CurrentThread.ManagedThreadId; done.Set(); });
      Assert.True(done.Wait(5000));
      Assert.Equal(UiThread.Id, ran);
      Assert.Equal(UiThread.Id, posted);
      Assert.NotEqual(IntPtr.Zero, mShell.UIHandle);
    }

    [Fact]
    public void SettingsLoginWarnsOnAnEmptyOfficeIdElseLogsInAndShowsTheOutcome()
    {
      var warnings = new ConcurrentQueue<string>();
      // A stub that records the text and answers OK, so no modal dialog blocks the UI thread.
      mShell.MessageBoxShow = (text, title, buttons, icon) => { warnings.Enqueue(text); return DialogResult.OK; };
      var logins = new ConcurrentQueue<LoginStateChangedEvent>();
      CompositionRoot.Get<IBusService>().Subscribe<LoginStateChangedEvent>(logins.Enqueue);
      mShell.OpenSettings();
      Assert.True(mShell.IsSettingsOpened);
      var settings = form<SettingsForm>();

      mShell.ExecOnUIHandle(() =>
      {
        // Account and password are filled but the office is empty; exactly one warning, the
        // empty-office message, is expected.
        settings.AccountBox.Text = "101";
        settings.PasswordBox.Text = "pw";
        settings.OfficeBox.Text = "";
        settings.LoginButton.PerformClick();
      });
      Assert.Equal(new[] { Strings.WarningMessageEmptyOfficeId }, warnings);

      mShell.ExecOnUIHandle(() =>
      {
        settings.OfficeBox.Text = "7";
        settings.LoginButton.PerformClick();
      });
      string status = null;
      // The second click's outcome arrives asynchronously, so the label is polled up to 100 times
      // at 50 ms, about 5 seconds, until it shows text.
      for (var i = 0; i < 100 && string.IsNullOrEmpty(status); i++)
      {
        Thread.Sleep(50);
        mShell.ExecOnUIHandle(() => status = settings.StatusLabel.Text);
      }
      var login = logins.Single();
      // This test starts no server, so the login is expected to end with NotPosted for account 101
      // and office 7.
      Assert.Equal(new object[] { 101, 7, NetworkErrorReason.NotPosted }, new object[] { login.AccountId, login.OfficeId, login.ErrorReason });
      Assert.Equal(Strings.ErrorMessageNetwork, status);
      Assert.Single(warnings);
    }

    [Fact]
    public void StartupToggleWritesAndRemovesTheRunValue()
    {
      Func<object> value = () =>
      {
        using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
          return key == null ? null : key.GetValue(StaticConfig.ClientApplicationName);
      };
      // The starting state is recorded so the test works whether or not the value exists
      // beforehand; the two clicks flip it and then flip it back.
      var initial = value() != null;
      mShell.OpenStartup();
      var toggle = form<StartupForm>().ToggleButton;
      mShell.ExecOnUIHandle(toggle.PerformClick);
      var toggled = value();
      mShell.ExecOnUIHandle(toggle.PerformClick);
      var back = value();

      Assert.Equal(!initial, toggled != null);
      Assert.Equal(initial, back != null);
      // Whichever read found the value must hold a quoted path ending in Print.UI.exe. For
      // example, if the value was absent at first, toggled holds it and back is null.
      Assert.EndsWith("Print.UI.exe\"", (string)(toggled ?? back));
    }
  }
}
