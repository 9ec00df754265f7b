/*
 * Runs the start's sequence against a local server fixture: the server is started on a copied data
 * file and a dev config is written, then Register, Join and the bus and remote starts follow. A
 * login as account 101 of office 1 must end up in AppConfig, with the session and timestamp taken
 * from the login event, and the session must also appear in the config file on disk. A published
 * card event must then come back as a successful posted event, and the server must log the card.
 * Logout and Stop run in finally even when an assertion fails.
 */
using System.IO;
using System.Threading;
using Print.Shared.Common.Injection;
using Print.Shared.Config;
using Print.Shared.Services.Bus;
using Print.UI;
using Print.UI.Services.Bus;
using Print.UI.Services.Remote;
using Print.UI.Services.Remote.RemoteParams;
using Xunit;

namespace Print.Tests
{
  public class StartTests
  {
    [Fact]
    public void TheStartsJoinsStoreALoginInAppConfigAndHandACardEventToTheServer()
    {
      using (var server = new PrintServerFixture())
      {
        server.Start(PrintServerFixture.CopyDataFile());
        server.WriteDevConfig();
        Program.Register();
        Program.Join();
        var bus = CompositionRoot.Get<IBusService>();
        var remote = CompositionRoot.Get<IRemoteService>();
        bus.Start();
        remote.Start();
        // Both listeners are set up before the login and the card publish, so the events those
        // raise are captured.
        var logins = BusEvents.Listen<LoginStateChangedEvent>(15000);
        var posted = BusEvents.Listen<CardEventPostedEvent>(15000);
        try
        {
          remote.Login(new LoginParams(101, "office1pass", 1, false));
          var login = logins();
          var config = AppConfig.Instance.Default;
          Assert.Equal(new object[] { 101, 1, "office1pass", login.Session, login.TimeStamp },
            new object[] { config.AccountId, config.OfficeId, config.Password, config.Session, config.TimeStamp });
          Assert.Contains(login.Session, File.ReadAllText(StaticConfig.AppConfigPath));

          // The card data is the five bytes 04 A1 B2 C3 D4; the server reports them hyphenated as
          // 04-A1-B2-C3-D4.
          bus.Publish(new CardReceivedEvent(this, null, true, new byte[] { 4, 0xA1, 0xB2, 0xC3, 0xD4 }));
          Assert.True(posted().IsSuccess);
          // The server writes its output on its own schedule, so the line is polled for up to 5000
          // ms.
          Assert.True(SpinWait.SpinUntil(() => server.Output.Contains("card in account 101 office 1 data 04-A1-B2-C3-D4 ok"), 5000));
        }
        finally
        {
          remote.Logout();
          remote.Stop();
        }
      }
    }
  }
}
