/*
 * Shows and switches whether the application starts at logon, kept as a value named after the
 * application under the current user's Run key. The button writes or deletes that value depending
 * on the state read just before the click, then refresh rereads the registry to set both the label
 * and the button text.
 */
using Microsoft.Win32;
using System.Windows.Forms;
using Print.Shared.Config;
using Print.UI.Resource;

namespace Print.UI.Services.Shell
{
  /// <summary>
  /// Turns the start at logon on or off: a value in the current user's Run key.
  /// </summary>
  internal sealed class StartupForm : ShellForm
  {
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private readonly Label mState = new Label();
    internal readonly Button ToggleButton = new Button();

    public StartupForm() : base(StaticConfig.ClientApplicationName, 90)
    {
      place(mState, 12, 12, 416);
      place(ToggleButton, 12, 48, 416, 28).Click += (s, e) =>
      {
        using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
        {
          // The quotes keep a path with spaces together as one command; passing false to
          // DeleteValue lets the delete of a value that is already gone pass without an error.
          if (IsEnabled)
            key.DeleteValue(StaticConfig.ClientApplicationName, false);
          else
            key.SetValue(StaticConfig.ClientApplicationName, "\"" + typeof(StartupForm).Assembly.Location + "\"");
        }
        refresh();
      };
      refresh();
    }

    internal static bool IsEnabled
    {
      get
      {
        // OpenSubKey gives null when the Run key does not exist, and that counts as disabled.
        using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
          return key != null && key.GetValue(StaticConfig.ClientApplicationName) != null;
      }
    }

    private void refresh()
    {
      var enabled = IsEnabled;
      mState.Text = enabled ? Strings.AutostartEnabled : Strings.AutostartDisabled;
      ToggleButton.Text = enabled ? Strings.DisableAutoStart : Strings.EnableAutoStart;
    }
  }
}
