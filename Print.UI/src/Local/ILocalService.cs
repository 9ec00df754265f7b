/*
 * Service contract that reports a connection flag and receives notices of app start with a process
 * id, app exit and received update paths.
 */
using Print.Shared.Common.Service;

namespace Print.UI.Services.Local
{
    public interface ILocalService : IService
    {
        bool IsConnected { get; }

        void OnAppStarted(int pid);
        void OnAppExited();
        void OnUpdatesReceived(string path);
    }
}
