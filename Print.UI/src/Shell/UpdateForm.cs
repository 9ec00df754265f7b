/*
 * Shows the running and the remote version and lets the user start the download at once. Accept
 * starts BeginGetUpdatesData on a pool thread with UpdateType.Now, and a 300 ms timer polls the
 * download percent. The bus handler only stores the UpdatesDataReceivedEvent in a volatile field.
 * The timer ticks on the UI thread, reads that field, stops itself and shows success or failure.
 * Closing the form disposes the timer and drops the subscription.
 */
using System;
using System.Windows.Forms;
using Print.Shared.Common.Injection;
using Print.Shared.Services.Bus;
using Print.Shared.Threading;
using Print.UI.Resource;
using Print.UI.Services.Bus.NetworkEvents;
using Print.UI.Services.Remote;
using Print.UI.Services.Updater;

namespace Print.UI.Services.Shell
{
  /// <summary>
  /// The current and the remote version; Accept downloads the update and shows its progress.
  /// </summary>
  internal sealed class UpdateForm : ShellForm
  {
    private readonly Label mProgress = new Label();
    private readonly Timer mTimer = new Timer { Interval = 300 };
    private volatile UpdatesDataReceivedEvent mReceived;

    public UpdateForm(IShellService shell) : base(Strings.UpdaterTitle, 150)
    {
      var updater = CompositionRoot.Get<IUpdaterService>();
      var remote = CompositionRoot.Get<IRemoteService>();
      var bus = CompositionRoot.Get<IBusService>();
      var available = updater.HasSomeUpdatesAvailable;
      place(new Label { Text = Strings.UpdaterCurrentVersion + ": " + shell.AppVersion }, 12, 12, 416);
      // A LastCheckTime still at its default means no check has answered yet, so the service is
      // shown as not available rather than as having no updates.
      place(new Label(), 12, 40, 416).Text = updater.LastCheckTime == default(DateTime) ? Strings.UpdaterServiceNotAvailable
        : available ? Strings.UpdaterNewVersion + ": " + updater.RemoteVersion : Strings.UpdaterNoUpdates;
      place(mProgress, 12, 68, 416);
      var accept = place(new Button { Text = Strings.UpdaterAccept, Enabled = available }, 168, 110, 126);
      place(new Button { Text = Strings.UpdaterCancel }, 302, 110, 126).Click += (s, e) => Close();

      var token = bus.Subscribe<UpdatesDataReceivedEvent>(ev => mReceived = ev);
      accept.Click += (s, e) =>
      {
        accept.Enabled = false;
        ThreadExecutor.ExecuteOnPool(() => remote.BeginGetUpdatesData(shell.AppVersion, updater.RemoteVersion, updater.RemotePath, UpdateType.Now));
        mTimer.Start();
      };
      mTimer.Tick += (s, e) =>
      {
        // The field is read once into a local so that stopping the timer and choosing the text
        // both see the same event.
        var received = mReceived;
        if (received != null)
          mTimer.Stop();
        mProgress.Text = received == null ? string.Format("{0}: {1:0}%", Strings.UpdaterDownloading, remote.UpdatesDownloadingPercents)
          : received.IsSuccess ? Strings.UpdaterDownloaded : Strings.UpdaterServiceNotAvailable;
      };
      FormClosed += (s, e) =>
      {
        mTimer.Dispose();
        bus.Unsubscribe(token);
      };
    }
  }
}
