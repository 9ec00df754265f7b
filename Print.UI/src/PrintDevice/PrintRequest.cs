/*
 * Holds one slip print job (print type, device, printer config, slip and account id) with its
 * completion callback.
 */
using Print.Shared.Config;
using Print.Shared.Log;
using Print.Shared.Network.Models.Slips;
using System;

namespace Print.UI.Services.PrintDevice
{
  public sealed class PrintRequest
  {
    #region Private members
    private Action<PrintRequest> mOnFinished;
    #endregion

    public PrintRequest(PrintType type, PrintDevice device, PrinterDeviceConfig config,
      SlipItem slip, int accountId, Action<PrintRequest> onFinished)
    {
      PrintType = type;
      Device = device;
      Config = config;
      Slip = slip;
      AccountId = accountId;
      mOnFinished = onFinished;
    }

    public PrintType PrintType { get; private set; }
    public PrintDevice Device { get; private set; }
    public PrinterDeviceConfig Config { get; private set; }
    public SlipItem Slip { get; private set; }
    public int AccountId { get; private set; }

    /// <summary>
    /// Sets the slip to Printed on success or back to Received on error before the callback runs.
    /// An exception from the callback is logged and not rethrown.
    /// </summary>
    public void InvokeOnFinished(bool withError)
    {
      Logger.Instance.Info("Finished print of the slip", Slip.Id, "with error", withError);
      Slip.State = withError ? SlipState.Received : SlipState.Printed;
      try
      {
        mOnFinished?.Invoke(this);
      }
      catch (Exception ex)
      {
        Logger.Instance.Warn("Failed to notify about slip state change to", Slip.State, "exception", ex);
      }
    }
  }
}
