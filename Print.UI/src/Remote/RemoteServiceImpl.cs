/*
 * Talks to the server through an APIClient and reports outcomes as events on the bus: logins by
 * uuid or by credentials, slip list requests, card events, update checks and update downloads.
 * Most Begin and Login calls check IsRunning, hand the request to a pool thread and return at
 * once. The client's callback publishes the result; when the client call itself returns false, a
 * failure event with the NotPosted reason is published instead. Logins by uuid are driven by
 * cashier login events subscribed in onStart. Login results are applied to service state in
 * publishLoginStateChangedEvent before subscribers see them. Update data is downloaded
 * synchronously on the caller's thread.
 */
namespace Print.UI.Services.Remote
{
    using System;
    using System.Globalization;
    using Print.Shared.Common.Generics;
    using Print.Shared.Common.Service;
    using Print.Shared.Config;
    using Print.Shared.Network.Client;
    using Print.Shared.Network.Models.Login;
    using Print.Shared.Network.Models.Slips;
    using Print.Shared.Services.Bus;
    using Print.Shared.Threading;
    using Print.Shared.Log;
    using Print.UI.Services.Bus;
    using Print.UI.Services.Remote.RemoteParams;
    using Print.UI.Services.Bus.NetworkEvents;

    public sealed class RemoteServiceImpl : BaseClientService<RemoteServiceImpl>, IRemoteService
    {
        /// <summary>
        /// Created in onStart and set to null in onStop; every API call goes through it.
        /// </summary>
        private APIClient mClient;
        private ISubscriptionToken mCashierLoginStateChangedToken;
        /// <summary>
        /// Seconds a delayed login sleeps on the pool thread before the request is sent.
        /// </summary>
        private const int DelayTimeoutSec = 10;
        /// <summary>
        /// Uuid from the last cashier login event; LoginWithUuid fails at once when it is empty,
        /// and Logout clears it.
        /// </summary>
        private string mLastUuid;
        /// <summary>
        /// Passed by ref to GetUpdatesData so the client can write download progress into it;
        /// UpdatesDownloadingPercents reads it.
        /// </summary>
        private double mUpdatesDownloadingPercents;

        public RemoteServiceImpl()
        {
        }

        public int CurrentAccountId { get; private set; }

        public int CurrentOfficeId { get; private set; }

        public bool IsLoginned { get; private set; }

        public RemoteProcedureState LoginProcedureState { get; private set; }

        public RemoteProcedureState GetSlipsProcedureState { get; private set; }

        public void LoginWithUuid(bool withDelay = false)
        {
            // InProgress is set before the IsRunning check, so a call on a stopped service still
            // ends in Finished, with no event.
            LoginProcedureState = RemoteProcedureState.InProgress;
            if (!IsRunning)
            {
                LoginProcedureState = RemoteProcedureState.Finished;
                return;
            }

            Logger.Instance.Info("Begin login for Uuid", mLastUuid, "with delay", withDelay);
            // IsLoginned reads false from here until a result is published.
            IsLoginned = false;
            // Without a uuid nothing is sent; the failure event is published on the calling
            // thread, before any pool work.
            if (string.IsNullOrEmpty(mLastUuid))
            {
                Logger.Instance.Warn("Uuid is empty, notify about fail");
                LoginProcedureState = RemoteProcedureState.Finished;
                publishLoginStateChangedEvent(new LoginStateChangedEvent(this, false, false, 0)
                {
                    ErrorReason = NetworkErrorReason.Failure,
                    Source = LoginStateSource.Login
                });
                Logger.Instance.Warn("Notified, stop login procedure");
                return;
            }

            // Everything below runs on a pool thread, including the optional delay, so the method
            // returns before the request is sent.
            ThreadExecutor.ExecuteOnPool(() =>
            {
                if (withDelay)
                {
                    Logger.Instance.Warn("Login by uuid with delay", DelayTimeoutSec, "sec");
                    ThreadExecutor.Sleep(TimeSpan.FromSeconds(DelayTimeoutSec));
                }
                
                Logger.Instance.Info("Execution of login by uuid", mLastUuid);
                // The callback runs when the server answers; the bool returned here decides
                // whether the NotPosted fallback below is published.
                var result = mClient.Login(mLastUuid,
                                           Singleton<AppConfig>.Instance.Default.NetworkTimeout,
                                           r =>
                {
                    Logger.Instance.Info("Received response from login");
                    Logger.Instance.Info("Is ok", r.IsSuccess, "uuid", mLastUuid);
                    // Card support is on if StaticConfig.ForceRfid forces it or the server reports
                    // it; for example, ForceRfid true with IsCardEnabled false still gives true.
                    var isRfidEnabled = StaticConfig.ForceRfid || r.IsCardEnabled;
                    Logger.Instance.Info("RFID is enabled", isRfidEnabled);
                    // Both login flags follow r.IsSuccess, and the account and office ids come
                    // from the response, since a uuid login carries none; a failed response is
                    // reported as InvalidInput.
                    var ev = new LoginStateChangedEvent(this, r.IsSuccess, r.IsSuccess, mLastUuid, r.AccountId, r.OfficeId)
                    {
                        TimeStamp    = r.TimeStamp,
                        Session      = r.Session,
                        ErrorReason  = r.IsSuccess ? NetworkErrorReason.None : NetworkErrorReason.InvalidInput,
                        Source       = LoginStateSource.Login,
                        IsCardEnabled = isRfidEnabled,
                    };
                    // Finished is set before publishing, so subscribers that read
                    // LoginProcedureState see the procedure as done.
                    LoginProcedureState = RemoteProcedureState.Finished;
                    Logger.Instance.Info("Prepare for notification about login state change");
                    publishLoginStateChangedEvent(ev);
                });
                Logger.Instance.Info("Execution of login result", result);
                // On a false return the service publishes the NotPosted failure itself, with zero
                // account and office ids.
                if (!result)
                {
                    LoginProcedureState = RemoteProcedureState.Finished;
                    publishLoginStateChangedEvent(new LoginStateChangedEvent(this, false, false, mLastUuid, 0, 0)
                    {
                        ErrorReason = NetworkErrorReason.NotPosted,
                        Source = LoginStateSource.Login
                    });
                }
            });
        }

        /// <summary>
        /// Same flow as LoginWithUuid, but the request uses the credentials in prms, and both the
        /// success and the failure events carry prms.AccountId, prms.Password and prms.OfficeId
        /// rather than ids from the response.
        /// </summary>
        public void Login(LoginParams prms)
        {
            LoginProcedureState = RemoteProcedureState.InProgress;
            if (!IsRunning)
            {
                LoginProcedureState = RemoteProcedureState.Finished;
                return;
            }

            Logger.Instance.Info("Begin login for", prms.AccountId, "and office id", prms.OfficeId);
            IsLoginned = false;
            ThreadExecutor.ExecuteOnPool(() =>
            {
                if (prms.WithDelay)
                {
                    Logger.Instance.Warn("Login with delay", DelayTimeoutSec, "sec");
                    ThreadExecutor.Sleep(TimeSpan.FromSeconds(DelayTimeoutSec));
                }
                
                Logger.Instance.Info("Execution of login");
                var result = mClient.Login(prms.AccountId, prms.OfficeId, prms.Password,
                                           Singleton<AppConfig>.Instance.Default.NetworkTimeout, r =>
                {
                    Logger.Instance.Info("Received response from login");
                    Logger.Instance.Info("Is ok", r.IsSuccess, "account id", prms.AccountId,
                                         "office id", prms.OfficeId, "timestamp", r.TimeStamp);
                    var isRfidEnabled = StaticConfig.ForceRfid || r.IsCardEnabled;
                    Logger.Instance.Info("RFID is enabled", isRfidEnabled);
                    var ev = new LoginStateChangedEvent(this, r.IsSuccess, r.IsSuccess, prms.AccountId, prms.Password, prms.OfficeId)
                    {
                        TimeStamp    = r.TimeStamp,
                        Session      = r.Session,
                        ErrorReason  = r.IsSuccess ? NetworkErrorReason.None : NetworkErrorReason.InvalidInput,
                        Source       = LoginStateSource.Login,
                        IsCardEnabled = isRfidEnabled,
                    };
                    LoginProcedureState = RemoteProcedureState.Finished;
                    Logger.Instance.Info("Prepare for notification about login state change");
                    publishLoginStateChangedEvent(ev);
                });
                Logger.Instance.Info("Execution of login result", result);
                if (!result)
                {
                    LoginProcedureState = RemoteProcedureState.Finished;
                    publishLoginStateChangedEvent(new LoginStateChangedEvent(this, false, false, prms.AccountId, prms.Password, prms.OfficeId)
                    {
                        ErrorReason = NetworkErrorReason.NotPosted,
                        Source = LoginStateSource.Login
                    });
                }
            });
        }

        /// <summary>
        /// Applies the event to service state before publishing it. The card flag goes into the
        /// shared AppConfig default, and IsLoginned, CurrentAccountId and CurrentOfficeId are
        /// copied from the event, so subscribers reading the service during Publish see the new
        /// values. This is the only place the two ids change.
        /// </summary>
        private void publishLoginStateChangedEvent(LoginStateChangedEvent ev)
        {
            Logger.Instance.Info("Update card enabled state to", ev.IsCardEnabled);
            Singleton<AppConfig>.Instance.Default.IsCardEnabled = ev.IsCardEnabled;
            IsLoginned = ev.IsLoginnedIn;
            CurrentAccountId = ev.AccountId;
            CurrentOfficeId = ev.OfficeId;
            Logger.Instance.Info("Set login state as", IsLoginned);
            // Exceptions from the bus are logged and swallowed, so they don't reach the pool
            // thread or the caller.
            try
            {
                BusService.Publish(ev);
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Failed to process login notification", ex);
            }
            Logger.Instance.Info("Done");
        }

        /// <summary>
        /// Logout is local: no server call is made, only the uuid is cleared and a logout event
        /// goes through publishLoginStateChangedEvent, which sets IsLoginned from it.
        /// </summary>
        public void Logout()
        {
            if (!IsRunning)
            {
                return;
            }

            // With the uuid cleared, the next cashier login counts as a new uuid, even if it
            // repeats the previous one.
            mLastUuid = string.Empty;
            Logger.Instance.Info("Begin logout procedure, notify all");
            
            publishLoginStateChangedEvent(new LoginStateChangedEvent(this, false, true, 0)
            {
                Source       = LoginStateSource.Logout
            });

            Logger.Instance.Info("Done");
        }

        protected override void onStart()
        {
            base.onStart();
            mClient = new APIClient();
            // The token is kept so onStop can remove this handler.
            mCashierLoginStateChangedToken = BusService.Subscribe<CashierLoginStateChangedEvent>(onCashierLoginStateChangedEvent);
        }

        /// <summary>
        /// Maps cashier events onto logins: a logout event logs out; a new uuid first logs out any
        /// active login, then stores the uuid and logs in; the same uuid logs in again only when
        /// not logged in. For example, logged in with uuid A and receiving B, the service publishes
        /// a logout, then starts a login with B. These logins never use the delay.
        /// </summary>
        private void onCashierLoginStateChangedEvent(CashierLoginStateChangedEvent ev)
        {
            if (!ev.IsLogin)
            {
                Logout();
            }
            else
            {
                if (mLastUuid != ev.Uuid)
                {
                    if (IsLoginned)
                    {
                        Logout();
                    }
                    mLastUuid = ev.Uuid;
                    LoginWithUuid();
                }
                else
                {
                    if (!IsLoginned)
                    {
                        LoginWithUuid();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the handler, then drops the client created in onStart.
        /// </summary>
        protected override void onStop()
        {
            base.onStop();
            BusService.Unsubscribe(mCashierLoginStateChangedToken);
            mClient = null;
        }

        /// <summary>
        /// Does nothing, and leaves GetSlipsProcedureState unchanged, when not logged in; otherwise
        /// it sends prms.OfficeId, prms.Timestamp and the AppConfig session, and the result arrives
        /// as a SlipsListUpdatedEvent.
        /// </summary>
        public void BeginGetSlips(GetSlipsParams prms)
        {
            if (!IsLoginned)
            {
                return;
            }
            GetSlipsProcedureState = RemoteProcedureState.InProgress;
            if (!IsRunning)
            {
                GetSlipsProcedureState = RemoteProcedureState.Finished;
                return;
            }

            Logger.Instance.Info("Begin get slips for", prms.OfficeId, "with timestamp", prms.Timestamp);
            ThreadExecutor.ExecuteOnPool(() =>
            {
                Logger.Instance.Info("Prepare for execution of API call of get slips");
                var result = mClient.GetSlips(prms.OfficeId, prms.Timestamp,
                                              Singleton<AppConfig>.Instance.Default.Session,
                                              Singleton<AppConfig>.Instance.Default.NetworkTimeout,
                                              r =>
                {
                    // Any response, successful or not, finishes the procedure; the event carries
                    // the slips and the reprint slips, and a failed response is marked
                    // InvalidInput.
                    GetSlipsProcedureState = RemoteProcedureState.Finished;
                    publishSlipsListUpdatedEvent(
                        new SlipsListUpdatedEvent(this, r.IsSuccess, r.Slips, r.ReprintSlips)
                        {
                            ErrorReason = r.IsSuccess ? NetworkErrorReason.None : NetworkErrorReason.InvalidInput
                        }
                    );
                });
                Logger.Instance.Info("Result of get slips execution", result);
                if (!result)
                {
                    GetSlipsProcedureState = RemoteProcedureState.Finished;
                    // When the request isn't posted, the event carries null slip lists with the
                    // NotPosted reason.
                    publishSlipsListUpdatedEvent(new SlipsListUpdatedEvent(this, false, null, null)
                    {
                        ErrorReason = NetworkErrorReason.NotPosted
                    });
                }
            });
        }

        private void publishSlipsListUpdatedEvent(SlipsListUpdatedEvent ev)
        {
            try
            {
                Logger.Instance.Info("Results about slips list updated");
                Logger.Instance.Info("Is ok", ev.IsSuccess);
                Logger.Instance.Info("Prepare for notification about slips list updated");
                BusService.Publish(ev);
                Logger.Instance.Info("Done");
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Failed to notify about slips list updated", ex);
            }
        }

        /// <summary>
        /// Needs a login, then a running service, and tracks no procedure state; the callback's
        /// bool becomes a CardEventPostedEvent, marked InvalidInput when false, and a false return
        /// from PushCardEvent yields a NotPosted event instead.
        /// </summary>
        public void BeginCardEvent(CardEventParams prms)
        {
            if (!IsLoginned)
            {
                return;
            }

            if (!IsRunning)
            {
                return;
            }

            Logger.Instance.Info("Notify about card event", prms.IsInserted, "data", prms.Data);
            ThreadExecutor.ExecuteOnPool(() =>
            {
                Logger.Instance.Info("Prepare for execution of API call of card event",
                                     prms.IsInserted, "data", prms.Data);
                var result = mClient.PushCardEvent(
                    prms.IsInserted,
                    prms.Data,
                    prms.AccountId,
                    prms.Password,
                    prms.OfficeId,
                    ok =>
                    {
                        publishCardEventPostedEvent(
                            new CardEventPostedEvent(this, ok)
                            {
                                ErrorReason = ok ? NetworkErrorReason.None : NetworkErrorReason.InvalidInput
                            }
                        );
                    }
                );
                Logger.Instance.Info("Result of card event execution", result);
                if (!result)
                {
                    publishCardEventPostedEvent(new CardEventPostedEvent(this, false)
                    {
                        ErrorReason = NetworkErrorReason.NotPosted
                    });
                }
            });
        }

        private void publishCardEventPostedEvent(CardEventPostedEvent ev)
        {
            try
            {
                Logger.Instance.Info("Results about slips list updated");
                Logger.Instance.Info("Is ok", ev.IsSuccess);
                Logger.Instance.Info("Prepare for notification about slips list updated");
                BusService.Publish(ev);
                Logger.Instance.Info("Done");
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Failed to notify about slips list updated", ex);
            }
        }

        /// <summary>
        /// Returns false only when the service is stopped or AppConfig has no credentials. Past
        /// those checks it returns true: when StaticConfig.NoUpdate skips the request, with no
        /// event, and when the request could not be sent, which is only logged. The client is
        /// called on the calling thread, and the answer arrives later as an UpdatesReceivedEvent.
        /// </summary>
        public bool BeginGetUpdates(Version appVersion)
        {
            if (!IsRunning)
            {
                return false;
            }

            if (!Singleton<AppConfig>.Instance.Default.HasCredentials())
            {
                Logger.Instance.Warn("Can not requestes updates, there are no any account id");
                return false;
            }

            if (StaticConfig.NoUpdate)
            {
                Logger.Instance.Warn("Updates has been disabled from command line");
                return true;
            }

            var accountId = Singleton<AppConfig>.Instance.Default.AccountId;
            Logger.Instance.Info("Request updates for", accountId);

            // The code is uppercased and cut to two letters; a culture with only a three-letter
            // code, such as "haw", is sent as "HA".
            var language         = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToUpperInvariant();
            if (language.Length > 2)
            {
                language = language.Substring(0, 2);
            }
            var requested = mClient.GetUpdates(language, StaticConfig.ClientApplicationName,
                            appVersion.ToString(), accountId, result =>
            {
                Logger.Instance.Info("Received updates result");
                Logger.Instance.Info("Local version", appVersion);
                // A null result still publishes an event, marked unsuccessful, carrying the local
                // version.
                if (result == null)
                {
                    Logger.Instance.Info("Response from updater is null, mark it as non success");
                }
                else
                {
                    Logger.Instance.Info("Remote version", result.RemoteVersion);
                    Logger.Instance.Info("Remote path", result.RemotePath);
                    Logger.Instance.Info("Update type", result.UpdateType);
                }
                publishUpdatesEvent(new UpdatesReceivedEvent(this, result != null, appVersion, result));
            });
            if (!requested)
            {
                Logger.Instance.Warn("Failed to get updates");
            }
            return true;
        }

        private void publishUpdatesEvent(UpdatesReceivedEvent ev)
        {
            try
            {
                Logger.Instance.Info("Results about updates received");
                Logger.Instance.Info("Is ok", ev.IsSuccess);
                Logger.Instance.Info("Prepare for notification about updates received");
                BusService.Publish(ev);
                Logger.Instance.Info("Done");
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Failed to notify about updates received", ex);
            }
        }
        
        private void publishUpdatesDataEvent(UpdatesDataReceivedEvent ev)
        {
            try
            {
                Logger.Instance.Info("Results about updates received");
                Logger.Instance.Info("Is ok", ev.IsSuccess);
                Logger.Instance.Info("Prepare for notification about updates received");
                BusService.Publish(ev);
                Logger.Instance.Info("Done");
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Failed to notify about updates received", ex);
            }
        }

        /// <summary>
        /// Set while BeginGetUpdatesData runs, so a second call returns without starting another
        /// download.
        /// </summary>
        public bool IsUpdatesDownloading { get; private set; }
        
        public double UpdatesDownloadingPercents { get { return mUpdatesDownloadingPercents; } }

        /// <summary>
        /// Downloads the update package to StaticConfig.UpdatePackedPath synchronously on the
        /// calling thread, while the client writes progress into mUpdatesDownloadingPercents. An
        /// UpdatesDataReceivedEvent follows both on completion, with the client's result, and after
        /// an exception, with false.
        /// </summary>
        public void BeginGetUpdatesData(Version localVersion, Version remoteVersion, string remotePath, UpdateType type)
        {
            if (!IsRunning)
            {
                return;
            }
            if (IsUpdatesDownloading)
            {
                return;
            }

            IsUpdatesDownloading = true;
            try
            {
                var localPath = StaticConfig.UpdatePackedPath;
                Logger.Instance.Info("Request updates data from: ", remotePath);
                Logger.Instance.Info("Local desintaion for saving: ", localPath);

                var result = mClient.GetUpdatesData(remotePath, localPath, ref mUpdatesDownloadingPercents);
                // Cleared before the event is published, so subscribers reacting to it see no
                // download in progress.
                IsUpdatesDownloading = false;
                if (!result)
                {
                    Logger.Instance.Warn("Failed to get updates data");
                }
                Logger.Instance.Info("Packed updates has been saved, notify update service");
                publishUpdatesDataEvent(new UpdatesDataReceivedEvent(this, result, localVersion, remoteVersion, remotePath, type));
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("Failed to get updates data", ex);
                // The flag is still set when GetUpdatesData itself threw, so it is reset here
                // before the failure event.
                if (IsUpdatesDownloading)
                {
                    IsUpdatesDownloading = false;
                }
                publishUpdatesDataEvent(new UpdatesDataReceivedEvent(this, false, localVersion, remoteVersion, remotePath, type));
            }
        }
    }
}
