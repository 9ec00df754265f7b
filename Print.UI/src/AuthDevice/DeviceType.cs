namespace Print.UI.Services.AuthDevice
{
  /// <summary>
  /// Kinds of authorization devices; the service scans each of them.
  /// </summary>
  public enum DeviceType
  {
    RFID
  }
}
