/*
 * Service contract that scans for authorization devices, finds one by id and connects or disconnects
 * them; an enabled service reports card events from the connected devices.
 */
using System.Collections.Generic;
using Print.Shared.Common.Service;

namespace Print.UI.Services.AuthDevice
{
  public interface IAuthDeviceService : IService
  {
    bool Enabled { get; set; }
    IEnumerable<AuthDeviceInfo> Devices { get; }
    bool IsScanningInProgress { get; }

    void ScanDevices();
    AuthDeviceInfo FindDevice(string id);
    bool IsDeviceConnected(DeviceType deviceType);
    AuthDeviceInfo GetConnectedDevice(DeviceType type);
    void ConnectAuthorizationDevice(AuthDeviceInfo device);
    void DisconnectAuthorizationDevices();
  }
}
