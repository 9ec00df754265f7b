using System;
using Print.UI.Core;

namespace Print.UI.Services.Shell
{
  public sealed class ShellServiceImpl : BaseClientService<ShellServiceImpl>, IShellService
  {
    public IntPtr UIHandle { get; private set; }
    public UIApplicationState State { get; set; }
    public Version AppVersion { get; private set; }
    public bool IsTrayVisible { set { } }
    public bool IsTrayMenuEnabled { get; set; }
    public bool IsSettingsOpened { get; private set; }

    public void ExecOnUIHandle(Action action)
    {
      action();
    }

    public void OpenSettings()
    {
    }

    public void OpenUpdate()
    {
    }

    public void OpenStartup()
    {
    }

    public void ShowError(string text, string title)
    {
    }

    public void ShowWarning(string text, string title)
    {
    }

    public bool ShowWarningYesNo(string text, string title)
    {
      return false;
    }

    public void ShowPopup(string title, string text, Action action)
    {
    }

    public void Exit()
    {
    }
  }
}
