/*
 * Tests the updater against a server fixture. Each test gets a new fixture on a fresh copy of the
 * data file. The constructor sets account 101 of office 1 in AppConfig, deletes any downloaded
 * package and starts the bus, remote and updater services. Dispose stops them in reverse order.
 * offer edits the copied data file so the server advertises a different update. One test sets
 * delivery to "now" and expects the package to be downloaded and its path sent over a pipe. The
 * other makes the remote version equal the local one and expects checks but no download, and no
 * checks after logout.
 */
using System;
using System.IO;
using System.Threading;
using Print.Shared.Common.Injection;
using Print.Shared.Config;
using Print.Shared.OS.IPC.Messages;
using Print.Shared.Services.Bus;
using Print.UI;
using Print.UI.Services.Bus.NetworkEvents;
using Print.UI.Services.Remote;
using Print.UI.Services.Updater;
using Xunit;

namespace Print.Tests
{
  public class UpdaterTests : IDisposable
  {
    private readonly PrintServerFixture mServer = new PrintServerFixture();
    private readonly string mData = PrintServerFixture.CopyDataFile();
    private readonly IUpdaterService mUpdater;

    public UpdaterTests()
    {
      mServer.Start(mData);
      mServer.WriteDevConfig();
      var config = AppConfig.Instance.Default;
      config.AccountId = 101;
      config.OfficeId = 1;
      config.Password = "office1pass";
      // Deleted first, so any package found later was downloaded by this test.
      File.Delete(StaticConfig.UpdatePackedPath);
      Program.Register();
      CompositionRoot.Get<IBusService>().Start();
      CompositionRoot.Get<IRemoteService>().Start();
      mUpdater = CompositionRoot.Get<IUpdaterService>();
      mUpdater.Start();
    }

    public void Dispose()
    {
      mUpdater.Stop();
      CompositionRoot.Get<IRemoteService>().Stop();
      mServer.Stop();
    }

    private void offer(string from, string to)
    {
      // A plain text replace on the copied file, so from must appear verbatim, quotes included.
      File.WriteAllText(mData, File.ReadAllText(mData).Replace(from, to));
    }

    [Fact]
    public void ANewerVersionIsDownloadedAndHandedToTheLocalServiceAtOnce()
    {
      offer("\"delayed\"", "\"now\"");
      // The pipe server exists before OnLogin, so the UpdatesReceivedMessage sent during it can be
      // read.
      using (var pipe = new TestPipeServer())
      {
        mUpdater.OnLogin();
        Assert.Equal(StaticConfig.UpdatePackedPath, pipe.Next<UpdatesReceivedMessage>().Path);
      }
      mUpdater.OnLogout();
      Assert.True(mUpdater.HasSomeUpdatesAvailable);
      Assert.Equal(new Version(1, 0, 1), mUpdater.RemoteVersion);
      Assert.Equal(mServer.BaseUrl + "/package", mUpdater.RemotePath);
      // The downloaded file must match update.pkg, which sits next to the data file, byte for
      // byte.
      Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(mData), "update.pkg")),
                   File.ReadAllBytes(StaticConfig.UpdatePackedPath));
    }

    [Fact]
    public void AnEqualVersionIsNotFetchedAndLogoutStopsTheChecks()
    {
      // The advertised "1.0.1" is replaced by the local version, so no update is newer.
      offer("\"1.0.1\"", "\"" + mUpdater.LocalVersion + "\"");
      var checks = 0;
      CompositionRoot.Get<IBusService>().Subscribe<UpdatesReceivedEvent>(e => Interlocked.Increment(ref checks));
      // A zero interval lets checks repeat at once, so two UpdatesReceivedEvent can arrive within
      // 10000 ms.
      mUpdater.TimeoutCheckerMin = 0;
      mUpdater.OnLogin();
      Assert.True(SpinWait.SpinUntil(() => checks >= 2, 10000));
      mUpdater.OnLogout();
      Assert.False(mUpdater.HasSomeUpdatesAvailable);
      Assert.True(DateTime.Now - mUpdater.LastCheckTime < TimeSpan.FromSeconds(10));
      Assert.False(File.Exists(StaticConfig.UpdatePackedPath));

      // The first pause lets a check already under way finish; during the next second the count
      // must not change.
      Thread.Sleep(500);
      var stopped = checks;
      Thread.Sleep(1000);
      Assert.Equal(stopped, checks);
    }
  }
}
