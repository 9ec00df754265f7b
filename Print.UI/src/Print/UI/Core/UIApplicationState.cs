namespace Print.UI.Core
{
  /// <summary>
  /// Where the program is in its life, shown by the tray.
  /// </summary>
  public enum UIApplicationState
  {
    Starting,
    Running,
    Stopped
  }
}
