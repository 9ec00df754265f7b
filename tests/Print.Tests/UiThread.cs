using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Print.Tests
{
  /// <summary>
  /// One STA thread running a message loop for all tests, as the start runs the shell: Mono's
  /// WindowsFormsSynchronizationContext posts to the first thread that made a control.
  /// </summary>
  internal static class UiThread
  {
    private static readonly Lazy<Control> sPump = new Lazy<Control>(() =>
    {
      Control pump = null;
      var ready = new ManualResetEventSlim();
      var thread = new Thread(() =>
      {
        pump = new Control();
        pump.CreateControl();
        Id = Thread.CurrentThread.ManagedThreadId;
        ready.Set();
        Application.Run();
      }) { IsBackground = true };
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      Assert.True(ready.Wait(10000));
      return pump;
    });

    public static int Id { get; private set; }

    public static void Invoke(Action action)
    {
      sPump.Value.Invoke(action);
    }
  }
}
