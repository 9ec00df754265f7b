/*
 * Tests the slip store, the printer list and the polling loop. The store tests use
 * StorageServiceImpl directly on a temp XML file. The other tests go through start(), which
 * registers services as the start does, points the store at a temp file and starts the bus, store
 * and printer services. Polling tests either register RecordingPrintDevices so that print requests
 * are captured instead of printed, or start a PrintServerFixture and use loginOffice1 so polling
 * has a session. Log checks only look past the log length taken when a test begins, so output from
 * earlier tests cannot satisfy them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Print.Shared.Common.Injection;
using Print.Shared.Common.Security;
using Print.Shared.Config;
using Print.Shared.Network.Models.Slips;
using Print.Shared.Services.Bus;
using Print.Shared.Services.Bus.Events;
using Print.UI;
using Print.UI.Core.Utils;
using Print.UI.Services.Bus;
using Print.UI.Services.Polling;
using Print.UI.Services.PrintDevice;
using Print.UI.Services.Remote;
using Print.UI.Services.Remote.RemoteParams;
using Print.UI.Services.Shell;
using Print.UI.Services.Storage;
using Xunit;

namespace Print.Tests
{
  public class StorageAndPollingTests
  {
    /// <summary>
    /// Slips default to Received. The URL ends with the id, so slip(11).Url ends in "/slip/11", and
    /// a comparison of URLs shows which stored copy came back.
    /// </summary>
    private static SlipItem slip(ulong id, SlipState state = SlipState.Received) =>
      new SlipItem { Id = id, State = state, Url = "http://127.0.0.1:9/slip/" + id };

    /// <summary>
    /// A new Guid per call, so no two stores share a file.
    /// </summary>
    private static string tempPath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

    private static void waitFor(Func<bool> condition) =>
      Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(15)));

    /// <summary>The log, read without blocking the logger's appends.</summary>
    private static string log()
    {
      // OpenOrCreate makes a missing log read as empty instead of throwing.
      using (var reader = new StreamReader(new FileStream(StaticConfig.LogPath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
        return reader.ReadToEnd();
    }

    /// <summary>Registers as the start does, the store in a temp file; starts bus, store and printers.</summary>
    private static IStorageService start()
    {
      Program.Register();
      var store = CompositionRoot.Get<IStorageService>();
      // Set before any Start, so the started store works on the temp file.
      store.DatabasePath = tempPath();
      CompositionRoot.Get<IBusService>().Start();
      store.Start();
      CompositionRoot.Get<IPrintDeviceService>().Start();
      return store;
    }

    /// <summary>Logs in as account 101 of office 1 and keeps the login in AppConfig, as the start's join does.</summary>
    private static void loginOffice1(IRemoteService remote, Func<LoginStateChangedEvent> logins)
    {
      remote.Login(new LoginParams(101, "office1pass", 1, false));
      var config = AppConfig.Instance.Default;
      // logins() waits for the login event, whose session is then kept in the config.
      config.Session = logins().Session;
      config.AccountId = 101; config.OfficeId = 1; config.Password = "office1pass"; config.UseCashierSettings = false;
    }

    private static Func<T> listen<T>() where T : BaseEvent => BusEvents.Listen<T>(20000);

    /// <summary>Keeps the requests handed on: under Mono the real service never finishes one.</summary>
    private sealed class RecordingPrintDevices : PrintDeviceServiceImpl, IPrintDeviceService
    {
      /// <summary>
      /// A concurrent queue, because requests are queued by the polling side while the test reads
      /// Count.
      /// </summary>
      public readonly ConcurrentQueue<PrintRequest> Requests = new ConcurrentQueue<PrintRequest>();
      /// <summary>
      /// new hides the base Print. Because the class lists IPrintDeviceService again, calls through
      /// the interface reach this method.
      /// </summary>
      public new void Print(PrintRequest request) => Requests.Enqueue(request);
    }

    [Fact]
    public void StoreAddsEachIdOnceRequeuesReprintsAndGivesTheOldestByStateAccountAndOffice()
    {
      var store = new StorageServiceImpl { DatabasePath = tempPath() };
      // An empty store answers null instead of throwing.
      Assert.Null(store.GetNextSlip(SlipState.Received, 1, 2));
      store.AddSlipsRange(new[] { slip(1), slip(2) }, null, 1, 2);
      // A second slip with id 1 and a different URL is ignored; the next slip later still carries
      // the first URL.
      store.AddSlipsRange(new[] { new SlipItem { Id = 1, Url = "other" } }, null, 1, 2);
      // A null list is accepted and adds nothing.
      store.AddSlipsRange(null, null, 1, 2);
      store.AddSlip(slip(3), 5, 2);

      // The oldest Received slip for account 1 and office 2 is slip 1. Slip 3 is only found under
      // account 5, and office 3 finds nothing.
      var next = store.GetNextSlip(SlipState.Received, 1, 2);
      Assert.Equal(slip(1).Url, next.Url);
      Assert.Equal(3UL, store.GetNextSlip(SlipState.Received, 5, 2).Id);
      Assert.Null(store.GetNextSlip(SlipState.Received, 1, 3));

      next.State = SlipState.Printed;
      // Once slip 1 is updated to Printed, the Received queue moves on to slip 2.
      store.UpdateSlip(next);
      Assert.Equal(2UL, store.GetNextSlip(SlipState.Received, 1, 2).Id);
      Assert.Equal(1UL, store.GetNextSlip(SlipState.Printed, 1, 2).Id);

      // The second list sends slip 1 back from Printed to Received. It now comes after slip 2, so
      // a reprint goes to the back of the queue.
      store.AddSlipsRange(null, new[] { slip(1, SlipState.Printed) }, 1, 2);
      Assert.Null(store.GetNextSlip(SlipState.Printed, 1, 2));
      Assert.Equal(2UL, store.GetNextSlip(SlipState.Received, 1, 2).Id);
      // A new SlipItem with id 2 updates the stored slip, so updates match by id, not by
      // reference.
      store.UpdateSlip(slip(2, SlipState.Printed));
      Assert.Equal(1UL, store.GetNextSlip(SlipState.Received, 1, 2).Id);
    }

    [Fact]
    public void StoreSurvivesReopeningResetsPrintingAndEmpties()
    {
      var path = tempPath();
      // This instance writes the file; the next instance reads it back, which shows the slips
      // persist.
      new StorageServiceImpl { DatabasePath = path }.AddSlipsRange(new[] { slip(1, SlipState.Printing), slip(2, SlipState.Printed) }, null, 1, 2);

      var store = new StorageServiceImpl { DatabasePath = path };
      Assert.Equal(1UL, store.GetNextSlip(SlipState.Printing, 1, 2).Id);
      // ResetSlips turns the Printing slip back to Received and leaves the Printed one alone.
      store.ResetSlips();
      Assert.Null(store.GetNextSlip(SlipState.Printing, 1, 2));
      Assert.Equal(1UL, store.GetNextSlip(SlipState.Received, 1, 2).Id);
      Assert.Equal(2UL, store.GetNextSlip(SlipState.Printed, 1, 2).Id);

      store.DeleteAllSlips();
      // A fresh instance on the same path finds nothing, so the deletion reached the file.
      Assert.Null(new StorageServiceImpl { DatabasePath = path }.GetNextSlip(SlipState.Received, 1, 2));
      File.Delete(path);
    }

    [Fact]
    public void PrintDevicesAreScannedFromCupsAndAnUnknownIdFallsBackToTheFirst()
    {
      Program.Register();
      var devices = CompositionRoot.Get<IPrintDeviceService>();
      devices.Start();
      // The scan must yield a printer named PDF, whose id is the MD5 hash of that name.
      var pdf = devices.Devices.Single(d => d.Name == "PDF");
      Assert.Same(pdf, devices.GetPrintDevice(Hash.GetMD5Hash("PDF")));
      Assert.Same(devices.Devices.First(), devices.GetPrintDevice("unknown"));
      devices.Stop();
      // After Stop, a lookup answers null even for a known id, and does not fall back to the first
      // printer.
      Assert.Null(devices.GetPrintDevice(pdf.Id));
    }

    [Fact]
    public void PrintTimerMarksTheNextReceivedSlipPrintingAndHandsItToTheConfiguredPrinter()
    {
      var store = start();
      // The configured printer is given by id, the MD5 hash of its name.
      AppConfig.Instance.Default.PrintDevice = Hash.GetMD5Hash("PDF");
      var logStart = log().Length;
      store.AddSlip(slip(11), 0, 0);
      // Slip 12 belongs to another account and office and must stay Received while slip 11 is
      // printed.
      store.AddSlip(slip(12), 5, 6);
      // The shell on the UI thread: a WebBrowser on a pool thread leaves it a context that stalls HTTP.
      var shell = CompositionRoot.Get<IShellService>();
      UiThread.Invoke(shell.Start);
      var polling = CompositionRoot.Get<IPollingService>();
      // Enabled is set before Start, in the same order as the other polling tests.
      polling.Enabled = true;
      polling.Start();
      try
      {
        waitFor(() => store.GetNextSlip(SlipState.Printing, 0, 0)?.Id == 11);
        // The shell logs the navigation with the slip's id and URL once it takes the slip.
        waitFor(() => log().Substring(logStart).Contains("Navigate to slip 11 " + slip(11).Url));
        Assert.Contains("Device has been detected PDF", log().Substring(logStart));
        Assert.Equal(12UL, store.GetNextSlip(SlipState.Received, 5, 6).Id);
      }
      finally
      {
        polling.Stop();
        // The shell is stopped on its UI handle, as ShellTests.Dispose does.
        shell.ExecOnUIHandle(shell.Stop);
      }
    }

    [Fact]
    public void AFinishedPrintRequestLeavesTheSlipPrintedOrReceivedInTheStore()
    {
      var store = start();
      var devices = new RecordingPrintDevices();
      devices.Start();
      // Registered in place of the real printer service before polling is fetched and started.
      CompositionRoot.Register<IPrintDeviceService>(() => devices);
      var polling = CompositionRoot.Get<IPollingService>();
      store.AddSlipsRange(new[] { slip(21), slip(22) }, null, 0, 0);
      polling.Enabled = true;
      polling.Start();
      // Polling is stopped once both slips are handed over, so no further requests arrive while
      // finishing.
      waitFor(() => devices.Requests.Count == 2);
      polling.Stop();

      var requests = devices.Requests.ToArray();
      Assert.Equal(new[] { 21UL, 22UL }, requests.Select(r => r.Slip.Id));
      // Finishing with false leaves slip 21 Printed; finishing with true puts slip 22 back in
      // Received.
      requests[0].InvokeOnFinished(false);
      requests[1].InvokeOnFinished(true);
      Assert.Equal(21UL, store.GetNextSlip(SlipState.Printed, 0, 0).Id);
      Assert.Equal(22UL, store.GetNextSlip(SlipState.Received, 0, 0).Id);
    }

    [Fact]
    public void PollingStoppedAndStartedAgainPollsTheServerAgain()
    {
      using (var server = new PrintServerFixture())
      {
        server.Start(PrintServerFixture.CopyDataFile());
        server.WriteDevConfig();
        start();
        CompositionRoot.Register<IPrintDeviceService>(() => new RecordingPrintDevices());
        var remote = CompositionRoot.Get<IRemoteService>();
        remote.Start();
        var polling = CompositionRoot.Get<IPollingService>();
        var polls = 0;
        // Each SlipsListUpdatedEvent counts as one poll; Interlocked is used because events arrive
        // off the test thread.
        CompositionRoot.Get<IBusService>().Subscribe<SlipsListUpdatedEvent>(e => Interlocked.Increment(ref polls));
        try
        {
          loginOffice1(remote, listen<LoginStateChangedEvent>());
          // A 100 ms interval makes polls arrive quickly.
          polling.Timeout = TimeSpan.FromMilliseconds(100);
          polling.Enabled = true;
          polling.Start();
          waitFor(() => polls > 0);
          polling.Stop();
          // The pause lets a poll already in flight land before the count is taken, so only polls
          // after the restart count.
          Thread.Sleep(500);
          var stopped = polls;
          polling.Start();
          waitFor(() => polls > stopped);
        }
        finally
        {
          polling.Stop();
          remote.Stop();
        }
      }
    }

    [Fact]
    public void PolledSlipsOfTheLoggedInAccountAreStoredOthersDroppedAndAFailureLogsInAgain()
    {
      using (var server = new PrintServerFixture())
      {
        server.Start(PrintServerFixture.CopyDataFile());
        server.WriteDevConfig();
        var store = start();
        var remote = CompositionRoot.Get<IRemoteService>();
        remote.Start();
        // Resolved but not started; the slip requests below are issued directly through
        // BeginGetSlips.
        CompositionRoot.Get<IPollingService>();
        var logins = listen<LoginStateChangedEvent>();
        var slips = listen<SlipsListUpdatedEvent>();
        try
        {
          loginOffice1(remote, logins);
          var config = AppConfig.Instance.Default;
          // Slips are fetched from 1700000050 on. Slip 3 must be the next Received slip for
          // account 101 of office 1, and slip 2 must be in the store file.
          remote.BeginGetSlips(ParamsConstructor.GetSlipsParams(1700000050));
          Assert.True(slips().IsSuccess);
          Assert.Equal(3UL, store.GetNextSlip(SlipState.Received, 101, 1).Id);
          Assert.Contains("Slip Id=\"2\"", File.ReadAllText(store.DatabasePath));

          // With the configured account changed to 202, a fetch from 0 must not store slip 1,
          // which is not that account's slip.
          config.AccountId = 202;
          remote.BeginGetSlips(ParamsConstructor.GetSlipsParams(0));
          Assert.True(slips().IsSuccess);
          Assert.DoesNotContain("Slip Id=\"1\"", File.ReadAllText(store.DatabasePath));

          config.AccountId = 101;
          // With a dead session the fetch fails, and a successful login event must follow it.
          config.Session = "dead";
          remote.BeginGetSlips(ParamsConstructor.GetSlipsParams(0));
          Assert.False(slips().IsSuccess);
          Assert.True(logins().IsSuccess);
        }
        finally { remote.Stop(); }
      }
    }
  }
}
