/*
 * Owns the UI side of the program. onStart creates a hidden form whose handle marks the UI thread,
 * sets ThreadExecutor.UIContext and builds the tray and its menu. Code on other threads reaches
 * windows, message boxes, balloons and tray state through ExecOnUIHandle, which invokes on that
 * form and waits. onStop closes the open windows and disposes the tray and the form. Exit only
 * publishes ExitApplicationEvent, leaving shutdown to that event's subscribers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Print.Shared.Threading;
using Print.UI.Core;
using Print.UI.Resource;
using Print.UI.Services.Bus;

namespace Print.UI.Services.Shell
{
  /// <summary>
  /// The tray shell: a hidden form on the UI thread, the tray icon with its menu, the windows and messages.
  /// </summary>
  public sealed class ShellServiceImpl : BaseClientService<ShellServiceImpl>, IShellService
  {
    private Form mForm;
    private NotifyIcon mTray;
    /// <summary>
    /// Action of the last balloon shown; a click on any balloon runs whichever action was set most
    /// recently.
    /// </summary>
    private Action mPopupAction;
    private UIApplicationState mState;

    /// <summary>
    /// Shows the message boxes; tests replace it.
    /// </summary>
    internal Func<string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> MessageBoxShow = MessageBox.Show;

    public IntPtr UIHandle { get; private set; }
    public Version AppVersion { get { return typeof(ShellServiceImpl).Assembly.GetName().Version; } }

    public UIApplicationState State
    {
      get { return mState; }
      set
      {
        mState = value;
        ExecOnUIHandle(updateTrayText);
      }
    }

    public bool IsTrayVisible { set { ExecOnUIHandle(() => { if (mTray != null) mTray.Visible = value; }); } }

    public bool IsTrayMenuEnabled
    {
      get { return mTray != null && mTray.ContextMenuStrip.Enabled; }
      set { ExecOnUIHandle(() => { if (mTray != null) mTray.ContextMenuStrip.Enabled = value; }); }
    }

    public bool IsSettingsOpened { get { return Application.OpenForms.OfType<SettingsForm>().Any(); } }

    /// <summary>
    /// Runs on the UI thread that starts the shell.
    /// </summary>
    protected override void onStart()
    {
      base.onStart();
      mForm = new Form { ShowInTaskbar = false };
      // Reading Handle creates the window, so InvokeRequired and Invoke work even though the form
      // is never shown.
      UIHandle = mForm.Handle;
      // Read after the form is created, because creating the first control installs the WinForms
      // synchronization context on this thread.
      ThreadExecutor.UIContext = SynchronizationContext.Current;

      var menu = new ContextMenuStrip();
      menu.Items.Add(Strings.TrayMenuSettings, null, (s, e) => OpenSettings());
      menu.Items.Add(Strings.TrayMenuUpdate, null, (s, e) => OpenUpdate());
      var startup = menu.Items.Add(string.Empty, null, (s, e) => OpenStartup());
      // Exit is posted rather than called, so the menu's click handler returns before the services
      // stop and the tray is disposed.
      menu.Items.Add(Strings.TrayMenuExit, null, (s, e) => mForm.BeginInvoke(new Action(Exit)));
      // The autostart label is rebuilt each time the menu opens, so it reflects the current
      // setting.
      menu.Opening += (s, e) => startup.Text = StartupForm.IsEnabled ? Strings.AutostartEnabled : Strings.AutostartDisabled;

      mTray = new NotifyIcon { Icon = SystemIcons.Application, ContextMenuStrip = menu, Visible = true };
      mTray.BalloonTipClicked += (s, e) => mPopupAction?.Invoke();
      updateTrayText();
    }

    protected override void onStop()
    {
      base.onStop();
      ExecOnUIHandle(() =>
      {
        // ToList copies the list first, since closing a form removes it from OpenForms; the hidden
        // form is disposed separately below.
        foreach (var form in Application.OpenForms.OfType<Form>().Where(f => f != mForm).ToList())
          form.Close();
        mTray.Visible = false;
        mTray.Dispose();
        mForm.Dispose();
        mForm = null;
        mTray = null;
      });
      // Cleared only after the UI work above, because ExecOnUIHandle waits for it to finish.
      ThreadExecutor.UIContext = null;
    }

    private void updateTrayText()
    {
      if (mTray == null)
        return;
      var text = mState == UIApplicationState.Stopped ? Strings.StatusOffline : Strings.StatusOnline;
      // NotifyIcon.Text rejects text of 64 characters or more, so longer status strings are cut to
      // 63.
      mTray.Text = text.Length > 63 ? text.Substring(0, 63) : text;
    }

    /// <summary>
    /// Runs the action on the UI thread and waits for it; runs it here before the shell starts.
    /// </summary>
    public void ExecOnUIHandle(Action action)
    {
      var form = mForm;
      // With no form, which is the case after stop as well as before start, the action runs on the
      // calling thread.
      if (form != null && form.InvokeRequired)
        form.Invoke(action);
      else
        action();
    }

    public void OpenSettings()
    {
      open(() => new SettingsForm(this));
    }

    public void OpenUpdate()
    {
      open(() => new UpdateForm(this));
    }

    public void OpenStartup()
    {
      open(() => new StartupForm());
    }

    private void open<T>(Func<T> create) where T : Form
    {
      ExecOnUIHandle(() =>
      {
        // Reuses an open window of that type instead of creating a second one; Activate brings it
        // to the front.
        var form = Application.OpenForms.OfType<T>().FirstOrDefault() ?? create();
        form.Show();
        form.Activate();
      });
    }

    public void ShowError(string text, string title)
    {
      ExecOnUIHandle(() => MessageBoxShow(text, title, MessageBoxButtons.OK, MessageBoxIcon.Error));
    }

    public void ShowWarning(string text, string title)
    {
      ExecOnUIHandle(() => MessageBoxShow(text, title, MessageBoxButtons.OK, MessageBoxIcon.Warning));
    }

    public bool ShowWarningYesNo(string text, string title)
    {
      var result = DialogResult.None;
      // Invoke waits until the box closes, so result is set before it is read; any answer other
      // than Yes counts as No.
      ExecOnUIHandle(() => result = MessageBoxShow(text, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning));
      return result == DialogResult.Yes;
    }

    public void ShowPopup(string title, string text, Action action)
    {
      ExecOnUIHandle(() =>
      {
        mPopupAction = action;
        if (mTray != null)
          mTray.ShowBalloonTip(5000, title, text, ToolTipIcon.Info);
      });
    }

    public void Exit()
    {
      BusService.Publish(new ExitApplicationEvent(this));
    }
  }

  /// <summary>
  /// A fixed-size window of the shell laid out in code.
  /// </summary>
  internal class ShellForm : Form
  {
    protected ShellForm(string title, int height)
    {
      Text = title;
      ClientSize = new Size(440, height);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;
    }

    protected T place<T>(T control, int x, int y, int width, int height = 0) where T : Control
    {
      control.SetBounds(x, y, width, height > 0 ? height : control.Height);
      Controls.Add(control);
      return control;
    }
  }
}
