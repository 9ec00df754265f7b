using System.Diagnostics;
namespace Print.UI.Services.AuthDevice.Scanners
{
  public static class AuthDeviceScannerFactory
  {
    /// <summary>
    /// Creates device scanner for specified type.
    /// </summary>
    /// <param name="type">Type of device.</param>
    /// <returns><see cref="Print.UI.Services.AuthDevice.AuthDeviceScanner"/> for specified device type.</returns>
    public static AuthDeviceScanner CreateScanner(DeviceType type)
    {
      switch (type)
      {
        case DeviceType.RFID:
          return new RFIDAuthDeviceScanner();
      }

      Debug.Assert(false, "Unknown request for device type scanner");
      return null;
    }
  }
}
