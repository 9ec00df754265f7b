using System;
using System.IO;
using System.Linq;
using Print.Shared.Common.Injection;
using Print.Shared.Config;
using Print.Shared.Config.Auth;
using Print.Shared.Network.Models.Login;
using Print.Shared.Services.Bus;
using Print.Shared.Services.Bus.Events;
using Print.UI;
using Print.UI.Services.Bus;
using Print.UI.Services.Bus.NetworkEvents;
using Print.UI.Services.Cashier;
using Print.UI.Services.Remote;
using Print.UI.Services.Remote.RemoteParams;
using Xunit;

namespace Print.Tests
{
  public class RemoteServiceTests : IDisposable
  {
    private const string Uuid = "5d1c6f0e-cashier-0001";
    private readonly PrintServerFixture mServer = new PrintServerFixture();
    private readonly string mData = PrintServerFixture.CopyDataFile();
    private readonly IBusService mBus;
    private readonly IRemoteService mRemote;

    public RemoteServiceTests()
    {
      mServer.Start(mData);
      mServer.WriteDevConfig();
      Program.Register();
      mBus = CompositionRoot.Get<IBusService>();
      mRemote = CompositionRoot.Get<IRemoteService>();
      mBus.Start();
      mRemote.Start();
    }

    public void Dispose()
    {
      CompositionRoot.Get<ICashierService>().Stop();
      mRemote.Stop();
      mServer.Stop();
    }

    private static Func<T> listen<T>() where T : BaseEvent
    {
      return BusEvents.Listen<T>(15000);
    }

    private LoginStateChangedEvent loginOffice1(Func<LoginStateChangedEvent> next, string password = "office1pass")
    {
      mRemote.Login(new LoginParams(101, password, 1, false));
      return next();
    }

    [Fact]
    public void LoginByPasswordFailsOnAWrongOneAndOnAStoppedServerAndLogsOut()
    {
      var next = listen<LoginStateChangedEvent>();
      var ev = loginOffice1(next);
      Assert.True(ev.IsSuccess && ev.IsLoginnedIn && ev.IsCardEnabled && mRemote.IsLoginned);
      Assert.Equal(new object[] { 101, 1, NetworkErrorReason.None }, new object[] { ev.AccountId, ev.OfficeId, ev.ErrorReason });
      Assert.False(string.IsNullOrEmpty(ev.Session));
      Assert.True(ev.TimeStamp > 1700000000UL);

      mRemote.Logout();
      ev = next();
      Assert.Equal(LoginStateSource.Logout, ev.Source);
      Assert.False(ev.IsLoginnedIn || mRemote.IsLoginned);

      ev = loginOffice1(next, "wrong");
      Assert.False(ev.IsSuccess || mRemote.IsLoginned);
      Assert.Equal(NetworkErrorReason.InvalidInput, ev.ErrorReason);

      mServer.Stop();
      ev = loginOffice1(next);
      Assert.False(ev.IsSuccess);
      Assert.Equal(NetworkErrorReason.NotPosted, ev.ErrorReason);
    }

    [Fact]
    public void CashierAuthFileLogsInByUuidAndOutWhenItGoesAndNoUuidFails()
    {
      File.Delete(StaticConfig.AuthConfigPath);
      var next = listen<LoginStateChangedEvent>();
      mRemote.LoginWithUuid();
      Assert.Equal(NetworkErrorReason.Failure, next().ErrorReason);

      var cashier = CompositionRoot.Get<ICashierService>();
      cashier.Start();
      cashier.IsEnabled = true;
      try
      {
        Assert.True(new AuthConfig { Uuid = Uuid }.SaveTo(StaticConfig.AuthConfigPath));
        var ev = next();
        Assert.True(ev.IsSuccess && ev.IsLoginnedIn && ev.WithUuid && mRemote.IsLoginned);
        Assert.Equal(new object[] { Uuid, 202, 2, false }, new object[] { ev.Uuid, ev.AccountId, ev.OfficeId, ev.IsCardEnabled });

        File.Delete(StaticConfig.AuthConfigPath);
        ev = next();
        Assert.Equal(LoginStateSource.Logout, ev.Source);
        Assert.False(mRemote.IsLoginned);
      }
      finally
      {
        File.Delete(StaticConfig.AuthConfigPath);
      }
    }

    [Fact]
    public void AfterLoginSlipsComeNewAndReprintApartCardEventsPostAndADeadSessionFails()
    {
      var ev = loginOffice1(listen<LoginStateChangedEvent>());
      AppConfig.Instance.Default.Session = ev.Session;
      var slips = listen<SlipsListUpdatedEvent>();
      var slipsParams = new GetSlipsParams(101, "office1pass", 1, 1700000050);
      mRemote.BeginGetSlips(slipsParams);
      var got = slips();
      Assert.True(got.IsSuccess);
      Assert.Equal(new[] { 3UL }, got.Slips.Select(s => s.Id));
      Assert.Equal(new[] { 2UL }, got.ReprintSlips.Select(s => s.Id));
      Assert.True(got.Slips.Single().IsScale);
      Assert.Equal(mServer.BaseUrl + "/slips/3", got.Slips.Single().Url);

      var card = listen<CardEventPostedEvent>();
      mRemote.BeginCardEvent(new CardEventParams(101, "office1pass", 1, true, new byte[] { 0x04, 0xA1 }));
      Assert.True(card().IsSuccess);

      AppConfig.Instance.Default.Session = "dead";
      mRemote.BeginGetSlips(slipsParams);
      got = slips();
      Assert.False(got.IsSuccess);
      Assert.Equal(NetworkErrorReason.InvalidInput, got.ErrorReason);
    }

    [Fact]
    public void AnOlderVersionGetsTheUpdateAndItsPackageTheCurrentOneNone()
    {
      var config = AppConfig.Instance.Default;
      config.AccountId = 101;
      config.OfficeId = 1;
      config.Password = "office1pass";
      var updates = listen<UpdatesReceivedEvent>();
      Assert.True(mRemote.BeginGetUpdates(new Version(1, 0, 0)));
      var ev = updates();
      Assert.True(ev.IsSuccess);
      Assert.Equal(new object[] { new Version(1, 0, 1), UpdateType.Delayed }, new object[] { ev.RemoteVersion, ev.UpdateType });

      File.Delete(StaticConfig.UpdatePackedPath);
      mRemote.BeginGetUpdatesData(ev.LocalVersion, ev.RemoteVersion, ev.RemotePath, ev.UpdateType);
      Assert.Equal(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(mData), "update.pkg")),
                   File.ReadAllBytes(StaticConfig.UpdatePackedPath));
      Assert.Equal(100, mRemote.UpdatesDownloadingPercents);

      mRemote.BeginGetUpdates(new Version(1, 0, 1));
      Assert.False(updates().IsSuccess);
    }
  }
}
