using System;

namespace Print.UI.Services.Updater
{
  public sealed class UpdaterServiceImpl : BaseClientService<UpdaterServiceImpl>, IUpdaterService
  {
    public int TimeoutCheckerMin { get; set; }
    public bool HasSomeUpdatesAvailable { get; private set; }
    public DateTime LastCheckTime { get; private set; }
    public Version LocalVersion { get; private set; }
    public Version RemoteVersion { get; private set; }
    public string RemotePath { get; private set; }

    public void OnLogin()
    {
    }

    public void OnLogout()
    {
    }
  }
}
