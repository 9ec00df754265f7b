/*
 * Drives slip printing with two timers and one bus subscription. The network timer asks the remote
 * service for slips newer than the saved timestamp. Each SlipsListUpdatedEvent is then either
 * saved to storage under the current account and office, or, on failure, answered with a relogin
 * using the saved credentials. The print timer ticks every second: it takes the next Received slip
 * from storage, marks it Printing and hands a PrintRequest to the print device service, whose
 * completion callback writes the final state back. Enabled gates both timer handlers, and setting
 * Timeout restarts the network timer.
 */
using Print.Shared.Common.Generics;
using Print.Shared.Common.Injection;
using Print.Shared.Config;
using Print.Shared.Log;
using Print.Shared.Network.Models.Slips;
using Print.Shared.Services.Bus;
using Print.Shared.Threading;
using Print.UI.Core.Utils;
using Print.UI.Services.Bus;
using Print.UI.Services.PrintDevice;
using Print.UI.Services.Remote;
using Print.UI.Services.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Print.UI.Services.Polling
{
  public sealed class PollingServiceImpl : BaseClientService<PollingServiceImpl>, IPollingService
  {
    #region Private members
    /// <summary>
    /// Starts with a one-second interval (set in onTimeoutChanged) and switches to Timeout after
    /// its first tick.
    /// </summary>
    private readonly ThreadPoolTimer mNetworkTimer = new ThreadPoolTimer(typeof(PollingServiceImpl).Name + "_networktimer");
    private readonly ThreadPoolTimer mPrintTimer = new ThreadPoolTimer(typeof(PollingServiceImpl).Name + "_printtimer");
    private readonly IRemoteService mRemoteService = CompositionRoot.Get<IRemoteService>();
    private readonly IBusService mBusService = CompositionRoot.Get<IBusService>();
    private readonly IStorageService mStorageService = CompositionRoot.Get<IStorageService>();
    private readonly IPrintDeviceService mPrintDeviceService = CompositionRoot.Get<IPrintDeviceService>();
    /// <summary>
    /// Kept so the finalizer can remove the same subscription.
    /// </summary>
    private ISubscriptionToken mSlipsListUpdatedToken;
    /// <summary>
    /// Set by onTimeoutChanged; while true, the next network tick must replace the one-second start
    /// interval with Timeout.
    /// </summary>
    private bool mIsFirstTime = false;
    /// <summary>
    /// Serializes onSlipsListUpdated, so two results cannot save slips or start relogins at the
    /// same time.
    /// </summary>
    private readonly object mLock = new object();
    private TimeSpan mTimeout;
    #endregion

    #region Constructor
    public PollingServiceImpl()
    {
      // Slip list results arrive through the bus as SlipsListUpdatedEvent and are handled by
      // onSlipsListUpdated.
      mSlipsListUpdatedToken = mBusService.Subscribe<SlipsListUpdatedEvent>(onSlipsListUpdated);
      mNetworkTimer.OnElapsed += onNetworkTimer_OnElapsed;
      mPrintTimer.OnElapsed += onPrintTimer_OnElapsed;
      //Pool for changes with 1 second period, polling network with delay and timeout
      mPrintTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
    }

    /// <summary>
    /// Runs only when the garbage collector finalizes the instance, so the subscription lives at
    /// least as long as the object.
    /// </summary>
    ~PollingServiceImpl()
    {
      Logger.Instance.Info("Unmap from events from Poll service");
      mBusService.Unsubscribe<SlipsListUpdatedEvent>(mSlipsListUpdatedToken);
    }
    #endregion

    /// <summary>
    /// The slip is stored as Printing before the request is sent, so it no longer matches the
    /// Received query in the print timer. The device comes from the configured id; GetPrintDevice
    /// falls back to the first installed device. A missing stored printer config is replaced by one
    /// the device generates.
    /// </summary>
    private void handleSlipPrint(SlipItem slip, int accountId)
    {
      Logger.Instance.Info("Handle slip print", slip.Id, "account id", accountId);
      PrintDevice.PrintDevice printDevice = mPrintDeviceService.GetPrintDevice(
        AppConfig.Instance.Default.PrintDevice);
      // No device at all: the slip keeps the Received state and the next print tick tries it
      // again.
      if (printDevice == null)
      {
        Logger.Instance.Info("Can not get print device!");
        return;
      }

      Logger.Instance.Info("Prepare for reading of config for print device",
        printDevice.Name, "id", printDevice.Id);
      PrinterDeviceConfig printerDeviceConfig = AppConfig.Instance.Default
        .GetPrinterDeviceConfig(printDevice.Id);
      if (printerDeviceConfig == null)
      {
        Logger.Instance.Info("Print config does not exists, use default generated");
        printerDeviceConfig = printDevice.GenerateConfig();
      }

      Logger.Instance.Info("Changing slip state to Priniting", slip.Id);
      slip.State = SlipState.Printing;
      mStorageService.UpdateSlip(slip);

      Logger.Instance.Info("Make print request to print service");
      //Make real print
      PrintRequest printRequest = new PrintRequest(
        AppConfig.Instance.Default.PrintType,
        printDevice, printerDeviceConfig, slip, accountId, onPrintRequestHandlingFinished);
      // Print only schedules the work and returns; the result arrives later in
      // onPrintRequestHandlingFinished.
      mPrintDeviceService.Print(printRequest);
      Logger.Instance.Info("Done");
    }

    /// <summary>
    /// PrintRequest.InvokeOnFinished has already set the state (Printed, or Received on error)
    /// before this runs. Saving it here makes a failed slip eligible for the print timer again.
    /// </summary>
    private void onPrintRequestHandlingFinished(PrintRequest request)
    {
      Logger.Instance.Info("Print request handling has been finished for", request.Slip.Id);
      if (request.Slip.State == SlipState.Received)
        Logger.Instance.Warn("Possible fail to get it printed!", request.Slip.Id);

      Logger.Instance.Info("Update slip state in database", request.Slip.Id);
      mStorageService.UpdateSlip(request.Slip);
      Logger.Instance.Info("Done");
    }

    #region Private event handlers
    /// <summary>
    /// accId and officeId stay 0 when not logged in, or when the saved account and office differ
    /// from the session's, and storage is then queried with zeros.
    /// </summary>
    private void onPrintTimer_OnElapsed(object sender, TimerElapsedEventArgs e)
    {
      if (!Enabled)
        return;

      int accId = 0, officeId = 0;
      if (mRemoteService.IsLoginned)
      {
        // Logged in but no saved credentials: nothing is printed on this tick.
        if (!AppConfig.Instance.Default.HasCredentials())
          return;

        if (AppConfig.Instance.Default.AccountId == mRemoteService.CurrentAccountId &&
          AppConfig.Instance.Default.OfficeId == mRemoteService.CurrentOfficeId)
        {
          accId = mRemoteService.CurrentAccountId;
          officeId = mRemoteService.CurrentOfficeId;
        }
      }

      SlipItem slip = mStorageService.GetNextSlip(SlipState.Received, accId, officeId);
      if (slip == null)
        return;

      //Extract slip isn't null, start process with it
      handleSlipPrint(slip, accId);
    }

    /// <summary>
    /// On the first tick after a Timeout change, the interval is switched before the Enabled check,
    /// so it is applied even while disabled.
    /// </summary>
    private void onNetworkTimer_OnElapsed(object sender, TimerElapsedEventArgs e)
    {
      //Network message, setup required intervals

      //First occurred elapse of timer, set required timeout
      if (mIsFirstTime)
      {
        // With a zero Timeout, mIsFirstTime stays true and the timer keeps ticking every second
        // but returns here each time, so no poll is made until a nonzero Timeout is set.
        if (Timeout.TotalMilliseconds == 0)
          return;
        // For example, a Timeout of 30 seconds gives a first poll about one second after start,
        // then one every 30 seconds.
        mNetworkTimer.Interval = Timeout.TotalMilliseconds;
        mIsFirstTime = false;
      }

      if (!Enabled)
        return;

      makeNetworkPoll();
    }

    /// <summary>
    /// When not logged in, the credential checks are skipped and the request is still sent.
    /// </summary>
    private void makeNetworkPoll()
    {
      if (mRemoteService.IsLoginned)
      {
        //Should make one extra check for config consistency
        if (!AppConfig.Instance.Default.HasCredentials())
          return;

        bool areValid = AppConfig.Instance.Default.AccountId == mRemoteService.CurrentAccountId &&
          AppConfig.Instance.Default.OfficeId == mRemoteService.CurrentOfficeId;
        if (!areValid)
          return;
      }

      // The saved TimeStamp is passed so the request covers slips after that point.
      mRemoteService.BeginGetSlips(ParamsConstructor.GetSlipsParams(AppConfig.Instance.Default.TimeStamp));
    }
    #endregion

    /// <summary>
    /// A failed result leads to at most one relogin attempt; a successful one is stored through
    /// processSlips.
    /// </summary>
    private void onSlipsListUpdated(SlipsListUpdatedEvent ev)
    {
      //Avoid multiple events handling
      lock (mLock)
      {
        if (!ev.IsSuccess)
        {
          Logger.Instance.Warn("Failed to get slips list", ev.ErrorReason);
          // Relogin needs saved credentials that match the account and office the remote service
          // currently holds.
          if (!AppConfig.Instance.Default.HasCredentials())
          {
            Logger.Instance.Warn("Application has no credentials");
            return;
          }

          bool atLeastValid = AppConfig.Instance.Default.AccountId == mRemoteService.CurrentAccountId &&
            AppConfig.Instance.Default.OfficeId == mRemoteService.CurrentOfficeId;

          if (!atLeastValid)
          {
            Logger.Instance.Warn("Application has credentials, but they are not the same, settings accid",
              AppConfig.Instance.Default.AccountId, "service accid", mRemoteService.CurrentAccountId,
              "service officeid", mRemoteService.CurrentOfficeId);
            return;
          }

          // Skipping while a login runs keeps repeated poll failures from starting parallel
          // logins.
          if (mRemoteService.LoginProcedureState == RemoteProcedureState.InProgress)
          {
            Logger.Instance.Warn("Login procedure already in progress, skip relogin for the next try");
            return;
          }

          Logger.Instance.Info("Begin relogin with saved credentials");
          // UseCashierSettings chooses login by UUID; otherwise login uses parameters built from
          // the saved credentials.
          if (!AppConfig.Instance.Default.UseCashierSettings)
            mRemoteService.Login(ParamsConstructor.GetLoginParams(true));
          else
            mRemoteService.LoginWithUuid(true);
          return;
        }

        processSlips(ev.Slips, ev.ReprintSlips);
      }
    }

    /// <summary>
    /// Slips are saved only when logged in with saved credentials equal to the session's account
    /// and office. In every other case areValid stays false and the batch is dropped.
    /// </summary>
    private void processSlips(IEnumerable<SlipItem> items, IEnumerable<SlipItem> reprintItems)
    {
      bool areValid = false;
      int accId = 0, officeId = 0;
      if (mRemoteService.IsLoginned)
      {
        //Should make one extra check for config consistency
        if (!AppConfig.Instance.Default.HasCredentials())
          return;

        areValid = AppConfig.Instance.Default.AccountId == mRemoteService.CurrentAccountId &&
          AppConfig.Instance.Default.OfficeId == mRemoteService.CurrentOfficeId;

        accId = mRemoteService.CurrentAccountId;
        officeId = mRemoteService.CurrentOfficeId;
      }

      if (!areValid)
      {
        Logger.Instance.Warn("Received slips but account does not exists, drop it");
        return;
      }

      Logger.Instance.Info("Prepare for saving of slips for account", accId, "and office id", officeId);
      mStorageService.AddSlipsRange(items, reprintItems, accId, officeId);
      Logger.Instance.Info("Saved");
    }

    #region Public properties
    public bool Enabled { get; set; }
    /// <summary>
    /// Setting Timeout always restarts the network timer, even before onStart has run.
    /// </summary>
    public TimeSpan Timeout
    {
      get { return mTimeout; }
      set
      {
        mTimeout = value;
        onTimeoutChanged();
      }
    }
    #endregion

    /// <summary>
    /// Stops, resets the interval to one second and starts again, so a new Timeout takes effect on
    /// the tick after the next one.
    /// </summary>
    private void onTimeoutChanged()
    {
      mIsFirstTime = true;
      if(mNetworkTimer.IsRunning)
        mNetworkTimer.Stop();
      mNetworkTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds;
      mNetworkTimer.Start();
    }

    /// <summary>
    /// onTimeoutChanged starts the network timer with its one-second start interval; the print
    /// timer already has its interval from the constructor.
    /// </summary>
    protected override void onStart()
    {
      base.onStart();

      onTimeoutChanged();
      mPrintTimer.Start();
    }

    /// <summary>
    /// Both timers stop; the bus subscription stays in place.
    /// </summary>
    protected override void onStop()
    {
      base.onStop();

      mNetworkTimer.Stop();
      mPrintTimer.Stop();
    }
  }
}
