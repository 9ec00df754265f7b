/*
 * Finds authorization devices, keeps track of the ones connected, and forwards RFID card events to
 * the bus. ScanDevices rebuilds the list of known devices by running one factory-made scanner for
 * each DeviceType value. FindDevice then looks up a device in that list, and
 * ConnectAuthorizationDevice moves a device into the connected list once its RFID extension
 * connects. While a device is connected, its card-state events become CardReceivedEvent messages,
 * but only while Enabled is true. Stopping the service disconnects every connected device and
 * empties the connected list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Print.Shared.Common.Generics;
using Print.Shared.Services.Bus;
using Print.UI.Services.AuthDevice.Scanners;
using Print.UI.Services.AuthDevice.Scanners.Extensions;
using Print.UI.Services.Bus;
using Print.UI.Services;

namespace Print.UI.Services.AuthDevice
{
  public sealed class AuthDeviceServiceImpl : BaseClientService<AuthDeviceServiceImpl>, IAuthDeviceService
  {
    /// <summary>
    /// Holds only devices whose connect call succeeded, and at most one RFID device. It is emptied
    /// by DisconnectAuthorizationDevices.
    /// </summary>
    private List<AuthDeviceInfo> mConnectedDevices = new List<AuthDeviceInfo>();
    /// <summary>
    /// Holds the result of the latest scan. It is cleared at the start of each scan, so it never
    /// keeps devices from an earlier scan.
    /// </summary>
    private List<AuthDeviceInfo> mDevices = new List<AuthDeviceInfo>();

    /// <summary>
    /// These three flags keep GetConnectedDevice from logging the same message on every call: each
    /// message is logged once and then muted until the state it reports changes.
    /// </summary>
    private bool mIsDeviceConnectedReported = false;
    private bool mIsDeviceFoundReported = false;
    private bool mIsDeviceNotFoundReported = false;

    /// <summary>
    /// Is service enabled or not.
    /// </summary>
    public bool Enabled
    {
      get;
      set;
    }

    /// <summary>
    /// Collection of <see cref="Print.UI.Services.AuthDevice.AuthDeviceInfo"/> that shows what services detected.
    /// </summary>
    public IEnumerable<AuthDeviceInfo> Devices 
    {
      get { return mDevices; }
    }

    /// <summary>
    /// Result is scanner is scanning done.
    /// </summary>
    public bool IsScanningInProgress
    {
      get;
      private set;
    }

    /// <summary>
    /// Scan devices
    /// </summary>
    public void ScanDevices()
    {
      // The flag is reset after the catch, so it returns to false whether the scan succeeds or
      // throws.
      IsScanningInProgress = true;

      try
      {
        scanDevicesImpl();
      }
      catch (Exception e)
      {
        Singleton<Shared.Log.Logger>.Instance.Warn("Failed to Scan Auth devices", e);
      }

      IsScanningInProgress = false;
    }

    private void scanDevicesImpl()
    {
      Singleton<Shared.Log.Logger>.Instance.Info("Begin scanning procedure for auth devices");

      // If one scanner throws, the types after it are not scanned, and the list keeps only the
      // devices added before the exception.
      mDevices.Clear();
      var deviceTypes = Enum.GetValues(typeof(DeviceType));
      foreach (DeviceType deviceType in deviceTypes)
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Creation of auth device scanner for type", deviceType);
        // A new scanner is created for each enum value on every scan; none is reused between
        // scans.
        var scanner = AuthDeviceScannerFactory.CreateScanner(deviceType);

        Singleton<Shared.Log.Logger>.Instance.Info("Invoke scanning");
        var devices = scanner.ScanDevices();
        // A null result and an empty result are both treated as no devices; they differ only in
        // the log message.
        if (devices == null)
        {
          Singleton<Shared.Log.Logger>.Instance.Info("Scanning result is null");
        }
        else if (!devices.Any())
        {
          Singleton<Shared.Log.Logger>.Instance.Info("Scanning result is empty");
        }
        else
        {
          Singleton<Shared.Log.Logger>.Instance.Info("Scanning has been done, add", devices.Length, "devices");
          mDevices.AddRange(devices);
        }
      }


      Singleton<Shared.Log.Logger>.Instance.Info("End of scanning procedure for auth devices");
    }

    protected override void onStop()
    {
      base.onStop();

      // Runs after the base stop, so the hardware is released and the card-event handlers are
      // removed when the service stops.
      DisconnectAuthorizationDevices();
    }

    /// <summary>
    /// Find authorization device in list of devices that scanner enumerated.
    /// </summary>
    /// <param name="id">Id of looking device.</param>
    /// <returns><see cref="Print.UI.Services.AuthDevice.AuthDeviceInfo"/> if Id does exists in devices list, otherwise null.</returns>
    public AuthDeviceInfo FindDevice(string id)
    {
      Singleton<Shared.Log.Logger>.Instance.Info("Request for search of device with id", id);
      if (!mDevices.Any())
      {
        Singleton<Shared.Log.Logger>.Instance.Info("List of devices is empty, return null");
        return null;
      }

      Singleton<Shared.Log.Logger>.Instance.Info("Search for device");
      // The match is an exact ordinal string comparison. Ids are the MD5 hash of the device name,
      // so devices that share a name share an Id, and the first one in scan order is returned.
      var result = mDevices.FirstOrDefault(d => string.Equals(d.Id, id));
      if (result != null)
        Singleton<Shared.Log.Logger>.Instance.Info("Device with ID as been found", result.Name, "type", result.DeviceType);
      else
        Singleton<Shared.Log.Logger>.Instance.Info("Device does not exists");

      return result;
    }

    /// <summary>
    /// Check is device of specified type is connected.
    /// </summary>
    /// <param name="deviceType">Device type.</param>
    public bool IsDeviceConnected(DeviceType deviceType)
    {
      Singleton<Shared.Log.Logger>.Instance.Info("Checking for connected auth device with type", deviceType);
      foreach (var device in mConnectedDevices)
      {
        if (device.DeviceType == deviceType)
        {
          Singleton<Shared.Log.Logger>.Instance.Info("Device has been found, now this is", device.Name, "with id", device.Id);
          return true;
        }
      }

      Singleton<Shared.Log.Logger>.Instance.Info("Device does not found");
      return false;
    }

    /// <summary>
    /// Get first connected device with specified type.
    /// </summary>
    /// <param name="type">Device type.</param>
    /// <returns>Deivce or null.</returns>
    public AuthDeviceInfo GetConnectedDevice(DeviceType type)
    {
      if (!IsDeviceConnected(type))
      {
        if (!mIsDeviceConnectedReported)
        {
          Singleton<Shared.Log.Logger>.Instance.Warn("Device of such type is not connected", type);
          mIsDeviceConnectedReported = true;
        }

        return null;
      }

      // Once a device of this type is connected again, the "not connected" warning can be logged
      // again the next time the device goes missing.
      mIsDeviceConnectedReported = false;
      foreach (var device in mConnectedDevices)
      {
        if (device.DeviceType == type)
        {
          if (!mIsDeviceFoundReported)
          {
            Singleton<Shared.Log.Logger>.Instance.Info("Device has been found, now this is", device.Name, "with id", device.Id, "with type", type);
            mIsDeviceFoundReported = true;
          }

          // Finding a device re-enables the "does not found" message for a later miss.
          mIsDeviceNotFoundReported = false;
          return device;
        }
      }

      mIsDeviceConnectedReported = false;
      if (!mIsDeviceNotFoundReported)
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Device does not found: ", type);
        mIsDeviceNotFoundReported = true;
      }
      return null;
    }

    /// <summary>
    /// Connect to auhtorization device.
    /// </summary>
    /// <param name="device">Device.</param>
    public void ConnectAuthorizationDevice(AuthDeviceInfo device)
    {
      if (device == null)
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Device is null, skip it");
        return;
      }
      Singleton<Shared.Log.Logger>.Instance.Info("Begin connection to auth device", device.Id, "name", device.Name, "type", device.DeviceType);

      // Due to implementation limitations RFID devices may be only one instance.
      switch (device.DeviceType)
      {
        // RFID is the only type handled here; a device of any other type is logged and then
        // nothing more happens.
        case DeviceType.RFID:
          Singleton<Shared.Log.Logger>.Instance.Info("Device type is RFID, checking in connected");
          // Only one RFID device may be connected at a time. A second RFID device is skipped even
          // if it has a different Id.
          if (IsDeviceConnected(device.DeviceType))
          {
            Singleton<Shared.Log.Logger>.Instance.Info("Such device type does exists, skip it");
            return;
          }

          Singleton<Shared.Log.Logger>.Instance.Info("Prepare for auth device connection");
          if (processRFIDConnect(device))
          {
            Singleton<Shared.Log.Logger>.Instance.Info("Ok, device has been connected");
            // The device joins the connected list only after its extension reports a successful
            // connect, so a failed connect leaves the device unconnected.
            mConnectedDevices.Add(device);
          }
          break;
      }
    }

    /// <summary>
    /// Disconnect from all authorization devices.
    /// </summary>
    public void DisconnectAuthorizationDevices()
    {
      Singleton<Shared.Log.Logger>.Instance.Info("Prepare for disconnection for all auth devices");
      foreach (var device in mConnectedDevices)
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Prepare for disconnection for", device.Id, "name", device.Name, "type", device.DeviceType);
        switch (device.DeviceType)
        {
          case DeviceType.RFID:
            processRFIDDisconnect(device);
            break;
        }
      }

      // The list is cleared only after every device has been handled. Clearing it inside the loop
      // would change the collection while it is being enumerated.
      mConnectedDevices.Clear();
      Singleton<Shared.Log.Logger>.Instance.Info("Ok, devices has been disconnected");
    }

    private bool processRFIDConnect(AuthDeviceInfo device)
    {
      Singleton<Shared.Log.Logger>.Instance.Info("Prepare for auth device connection");

      // DeviceExtension is filled in elsewhere; it has to hold an RFIDDeviceExtension, otherwise
      // the connect is treated as a failure.
      var extension = device.DeviceExtension as RFIDDeviceExtension;
      if (extension == null)
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Can not unbox extension, is device type valid?");
        return false;
      }

      var result = extension.Connect();
      if (result)
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Auth device has been connected, map events");
        // The handler is subscribed only after a successful connect. processRFIDDisconnect removes
        // it again.
        extension.RFIDCardStateChanged += onExtension_RFIDCardStateChanged;
      }
      else
        Singleton<Shared.Log.Logger>.Instance.Info("Auth device failed to connect");

      return result;
    }

    private void processRFIDDisconnect(AuthDeviceInfo device)
    {
      Singleton<Shared.Log.Logger>.Instance.Info("Prepare for disconnection from auth device", device.Id, "name", device.Name, "type", device.DeviceType);
      var extension = device.DeviceExtension as RFIDDeviceExtension;
      if (extension == null)
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Can not unbox extension, is device type valid?");
        return;
      }


      Singleton<Shared.Log.Logger>.Instance.Info("Unmap event");
      // The handler is removed before Disconnect, so any event the extension raises while
      // disconnecting does not reach this service.
      extension.RFIDCardStateChanged -= onExtension_RFIDCardStateChanged;

      Singleton<Shared.Log.Logger>.Instance.Info("Prepare for disconnection");
      extension.Disconnect();

      Singleton<Shared.Log.Logger>.Instance.Info("Ok, disconnected");
    }

    private void onExtension_RFIDCardStateChanged(object sender, RFIDCardStateChangedEventArgs e)
    {
      Singleton<Shared.Log.Logger>.Instance.Debug("Received new RFID card state, is inserted", e.IsInserted);
      Singleton<Shared.Log.Logger>.Instance.Debug("Data:", e.Data);

      // Card events from connected devices are dropped while Enabled is false; the device stays
      // connected.
      if (!Enabled)
      {
        Singleton<Shared.Log.Logger>.Instance.Warn("AuthService is disabled, ignore event");
        return;
      }

      var extension = sender as RFIDDeviceExtension;
      if (extension == null)
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Can not unbox extension, is device type valid?");
        return;
      }

      try
      {
        Singleton<Shared.Log.Logger>.Instance.Info("Prepare for notification about RFID event");
        // extension.Parent is passed as the event's device. Exceptions thrown by the bus or its
        // subscribers are logged here, so they never reach the extension that raised the event.
        BusService.Publish(new CardReceivedEvent(this, extension.Parent, e.IsInserted, e.Data));
      }
      catch (Exception ex)
      {
        Singleton<Shared.Log.Logger>.Instance.Warn("Failed to handle RFID event", ex);
      }
    }
  }
}
