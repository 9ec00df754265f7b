/*
 * Service contract for update checks: a checker timeout in minutes, the last check time, local and
 * remote versions, the remote path, and login and logout hooks.
 */
using System;
using Print.Shared.Common.Service;

namespace Print.UI.Services.Updater
{
    public interface IUpdaterService : IService
    {
        int TimeoutCheckerMin { get; set; }
        bool HasSomeUpdatesAvailable { get; }
        DateTime LastCheckTime { get; }
        Version LocalVersion { get; }
        Version RemoteVersion { get; }
        string RemotePath { get; }

        void OnLogin();
        void OnLogout();
    }
}
