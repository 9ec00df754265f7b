/*
 * Service contract for the server: sign-in by credentials or by uuid, logout, and Begin calls that
 * fetch slips, post card events, check for updates and download update data. Callers can follow
 * progress through procedure states, the login flag, the current account and office ids, and a
 * download percentage.
 */
using Print.Shared.Common.Service;
using Print.UI.Services.Bus.NetworkEvents;
using Print.UI.Services.Remote.RemoteParams;

namespace Print.UI.Services.Remote
{
    public interface IRemoteService : IService
    {
        RemoteProcedureState LoginProcedureState { get; }
        RemoteProcedureState GetSlipsProcedureState { get; }
        int CurrentAccountId { get; }
        int CurrentOfficeId { get; }

        bool IsLoginned { get; }
        bool IsUpdatesDownloading { get; }
        double UpdatesDownloadingPercents { get; }

        void Login(LoginParams prms);
        void LoginWithUuid(bool withDelay = false);
        void Logout();
        void BeginGetSlips(GetSlipsParams prms);
        void BeginCardEvent(CardEventParams prms);
        bool BeginGetUpdates(System.Version appVersion);
        void BeginGetUpdatesData(System.Version localVersion, System.Version remoteVersion, string remotePath, UpdateType type);
    }
}
