/*
 * A settings window whose controls write straight into the default AppConfig. The printer, print
 * type and cashier box each save the config and publish ConfigurationChangedEvent when changed,
 * while login and logout go to the remote service. Login results reach the form through a bus
 * subscription that runs on the UI thread and is removed when the form closes. The driver button
 * adds a config entry for a printer that has none before showing the driver's dialog.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Print.Shared.Common.Injection;
using Print.Shared.Config;
using Print.Shared.Network.Models.Login;
using Print.Shared.Services.Bus;
using Print.UI.Resource;
using Print.UI.Services.Bus;
using Print.UI.Services.Cashier;
using Print.UI.Services.PrintDevice;
using Print.UI.Services.Remote;
using Print.UI.Services.Remote.RemoteParams;

namespace Print.UI.Services.Shell
{
  /// <summary>
  /// Login and logout, the printer and its driver's settings, the print type and the cashier mode.
  /// </summary>
  internal sealed class SettingsForm : ShellForm
  {
    private readonly IShellService mShell;
    /// <summary>
    /// DisplayMember shows each device's Name while SelectedItem stays the device object that save
    /// and showDriverSettings cast.
    /// </summary>
    private readonly ComboBox mPrinters = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
    private readonly ComboBox mPrintType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly CheckBox mCashier = new CheckBox { Text = Strings.WaitingForCashier };
    internal readonly TextBox AccountBox = new TextBox(), OfficeBox = new TextBox();
    internal readonly TextBox PasswordBox = new TextBox { UseSystemPasswordChar = true };
    internal readonly Button LoginButton = new Button { Text = Strings.LoginText };
    internal readonly Label StatusLabel = new Label();

    public SettingsForm(IShellService shell) : base(Strings.TrayMenuSettings, 320)
    {
      mShell = shell;
      var config = AppConfig.Instance.Default;
      var remote = CompositionRoot.Get<IRemoteService>();
      place(new Label { Text = Strings.Authorization, Font = new Font(Font, FontStyle.Bold) }, 12, 12, 416);
      place(new Label { Text = "Логин" }, 12, 43, 100);
      // Zero or less shows an empty box, so a missing account does not appear as 0.
      place(AccountBox, 120, 40, 308).Text = config.AccountId > 0 ? config.AccountId.ToString() : string.Empty;
      place(new Label { Text = "Пароль" }, 12, 73, 100);
      place(PasswordBox, 120, 70, 308).Text = config.Password;
      place(new Label { Text = "Офис" }, 12, 103, 100);
      place(OfficeBox, 120, 100, 308).Text = config.OfficeId > 0 ? config.OfficeId.ToString() : string.Empty;
      place(LoginButton, 120, 130, 150).Click += (s, e) => login();
      place(new Button { Text = Strings.LogoutText }, 278, 130, 150).Click += (s, e) => remote.Logout();
      place(StatusLabel, 12, 162, 416).Text = remote.IsLoginned ? Strings.LoginnedIn : string.Empty;

      var devices = CompositionRoot.Get<IPrintDeviceService>().Devices.ToArray();
      if (devices.Length == 0)
        place(new Label { Text = Strings.WarningMessageNoPrintersDetected }, 12, 190, 416, 36);
      else
      {
        mPrinters.Items.AddRange(devices);
        // Falls back to the first printer when the stored id matches none of the devices.
        mPrinters.SelectedItem = devices.FirstOrDefault(d => d.Id == config.PrintDevice) ?? devices[0];
        place(mPrinters, 12, 192, 290);
        place(new Button { Text = Strings.TrayMenuSettings }, 310, 191, 118).Click += (s, e) => showDriverSettings();
      }

      place(new Label { Text = Strings.DefaultPrintType }, 12, 228, 416);
      mPrintType.Items.AddRange(new object[] { Strings.StatusDefault, Strings.MonochromePrintType, Strings.GrayscalePrintType });
      // The item order must match the PrintType values, because the index is cast to and from
      // PrintType here and in save.
      place(mPrintType, 12, 250, 416).SelectedIndex = (int)config.PrintType;
      place(mCashier, 12, 282, 416).Checked = config.UseCashierSettings;

      // The change handlers are attached only after the initial values are set, so filling the
      // form neither saves nor toggles cashier mode.
      mPrinters.SelectedIndexChanged += (s, e) => save();
      mPrintType.SelectedIndexChanged += (s, e) => save();
      mCashier.CheckedChanged += (s, e) =>
      {
        // Cashier mode is switched on the service at once, before the config is saved.
        CompositionRoot.Get<ICashierService>().IsEnabled = mCashier.Checked;
        save();
      };
      var bus = CompositionRoot.Get<IBusService>();
      // The update goes through ExecOnUIHandle so the labels are touched only on the UI thread,
      // whichever thread the bus uses to deliver the event.
      var token = bus.Subscribe<LoginStateChangedEvent>(ev => mShell.ExecOnUIHandle(() => showLogin(ev)));
      // Unsubscribing on close keeps the bus from calling into a closed form.
      FormClosed += (s, e) => bus.Unsubscribe(token);
    }

    /// <summary>
    /// An id that is not a number counts as empty.
    /// </summary>
    private void login()
    {
      int accountId, officeId;
      // The checks run in order and only the first failure is shown; for example, "abc" as the
      // account gives the empty-login warning.
      if (!int.TryParse(AccountBox.Text, out accountId))
        mShell.ShowWarning(Strings.WarningMessageEmptyLogin, Strings.WarningMessageTitle);
      else if (PasswordBox.Text.Length == 0)
        mShell.ShowWarning(Strings.WarningMessageEmptyPassword, Strings.WarningMessageTitle);
      else if (!int.TryParse(OfficeBox.Text, out officeId))
        mShell.ShowWarning(Strings.WarningMessageEmptyOfficeId, Strings.WarningMessageTitle);
      else
      {
        // Clears the previous status; showLogin fills it in when the result arrives.
        StatusLabel.Text = string.Empty;
        CompositionRoot.Get<IRemoteService>().Login(new LoginParams(accountId, PasswordBox.Text, officeId, false));
      }
    }

    private void showLogin(LoginStateChangedEvent ev)
    {
      // The event can arrive after the form has been closed and disposed.
      if (IsDisposed)
        return;
      // A logout clears the status whatever its outcome; a NotPosted failure shows the network
      // error, and any other failure shows the login error.
      if (ev.Source == LoginStateSource.Logout)
        StatusLabel.Text = string.Empty;
      else if (ev.IsLoginnedIn)
        StatusLabel.Text = Strings.LoginnedIn;
      else
        StatusLabel.Text = ev.ErrorReason == NetworkErrorReason.NotPosted ? Strings.ErrorMessageNetwork : Strings.ErrorMessageLogin;
    }

    private void showDriverSettings()
    {
      // The driver button exists only when printers were found and one was selected, so the cast
      // has an item.
      var device = (PrintDevice.PrintDevice)mPrinters.SelectedItem;
      var config = AppConfig.Instance.Default;
      var deviceConfig = config.GetPrinterDeviceConfig(device.Id);
      // The generated config is added to the list before the dialog, so the changes made in it are
      // part of what save writes.
      if (deviceConfig == null)
        config.PrinterDevices.Add(deviceConfig = device.GenerateConfig());
      if (device.ShowSettings(mShell.UIHandle, deviceConfig))
        save();
      else
        mShell.ShowWarning(Strings.WarningMessageSettingsShowFailed, Strings.WarningMessageTitle);
    }

    private void save()
    {
      var config = AppConfig.Instance.Default;
      // Uses as rather than a cast: with no printers the box is empty, and the stored printer is
      // kept as it was.
      var device = mPrinters.SelectedItem as PrintDevice.PrintDevice;
      if (device != null)
        config.PrintDevice = device.Id;
      config.PrintType = (PrintType)mPrintType.SelectedIndex;
      config.UseCashierSettings = mCashier.Checked;
      config.SaveTo(StaticConfig.AppConfigPath);
      // Published after saving, so subscribers read the new values.
      CompositionRoot.Get<IBusService>().Publish(new ConfigurationChangedEvent(this));
    }
  }
}
