/*
 * Lists RFID readers: one device per PC/SC reader (a SmartCardDeviceExtension) and one per serial
 * port (a ZReaderDeviceExtension on that port, which finds out itself whether a reader answers).
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using PCSC;
using Print.Shared.Common.Generics;
using Print.UI.Services.AuthDevice.Scanners.Extensions;

namespace Print.UI.Services.AuthDevice.Scanners
{
  public sealed class RFIDAuthDeviceScanner : AuthDeviceScanner
  {
    public RFIDAuthDeviceScanner()
      : base(DeviceType.RFID)
    {
    }

    /// <summary>
    /// Each kind is scanned in its own try block, so an error in one still returns the other's
    /// devices; if both fail, the result is an empty array.
    /// </summary>
    public override AuthDeviceInfo[] ScanDevices()
    {
      var devices = new List<AuthDeviceInfo>();
      scanSmartCardReaders(devices);
      scanSerialPorts(devices);
      return devices.ToArray();
    }

    private void scanSmartCardReaders(List<AuthDeviceInfo> devices)
    {
      // Declared outside the try so that finally can release a context even when Establish or
      // GetReaders throws.
      SCardContext context = null;
      try
      {
        context = new SCardContext();
        context.Establish(SCardScope.System);

        var readers = context.GetReaders();
        Singleton<Shared.Log.Logger>.Instance.Info("SmartCard readers found:", readers.Length);
        foreach (var reader in readers)
        {
          // The PC/SC reader name becomes the device id.
          var info = new AuthDeviceInfo(reader, DeviceType.RFID);
          info.DeviceExtension = new SmartCardDeviceExtension(info);
          devices.Add(info);
        }
      }
      catch (Exception e)
      {
        Singleton<Shared.Log.Logger>.Instance.Warn("Failed to list SmartCard readers", e);
      }
      finally
      {
        if (context != null)
          context.Release();
      }
    }

    private void scanSerialPorts(List<AuthDeviceInfo> devices)
    {
      try
      {
        var ports = SerialPort.GetPortNames();
        Singleton<Shared.Log.Logger>.Instance.Info("Serial ports found:", ports.Length);
        foreach (var port in ports)
        {
          var info = new AuthDeviceInfo(port, DeviceType.RFID);
          // No reader is probed here, so a port that has other hardware or nothing attached is
          // still listed as a device.
          info.DeviceExtension = new ZReaderDeviceExtension(info, port);
          devices.Add(info);
        }
      }
      catch (Exception e)
      {
        Singleton<Shared.Log.Logger>.Instance.Warn("Failed to list serial ports", e);
      }
    }
  }
}
