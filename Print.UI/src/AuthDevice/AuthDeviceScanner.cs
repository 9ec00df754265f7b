/*
 * Abstract base for per-type device scanners; keeps the scanner's device type and returns the
 * devices it finds.
 */
namespace Print.UI.Services.AuthDevice
{
  public abstract class AuthDeviceScanner
  {
    public DeviceType DeviceType { get; private set; }
    protected AuthDeviceScanner(DeviceType type)
    {
      DeviceType = type;
    }
    
    public abstract AuthDeviceInfo[] ScanDevices();
  }
}
