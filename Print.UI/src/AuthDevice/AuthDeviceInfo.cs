using Print.Shared.Common.Generics;
using Print.Shared.Common.Security;

namespace Print.UI.Services.AuthDevice
{
  /// <summary>
  /// Basic structure for authorization device properties about device.
  /// </summary>
  public class AuthDeviceInfo
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Device name.</param>
    /// <param name="type">Type of device.</param>
    public AuthDeviceInfo(string name, DeviceType type)
    {
      Id = Hash.GetMD5Hash(name);
      Name = name;
      DeviceType = type;

      Singleton<Shared.Log.Logger>.Instance.Info("Creation of new AuthDevice with ID", Id, "name", Name, "type", DeviceType);
    }

    /// <summary>
    /// Device ID.
    /// </summary>
    /// <value>Device ID.</value>
    public string Id 
    { 
      get;
      private set; 
    }

    /// <summary>
    /// Device human readable name. 
    /// </summary>
    /// <value>Device human readable name.</value>
    public string Name
    {
      get;
      private set;
    }

    public DeviceType DeviceType 
    {
      get;
      private set; 
    }

    public object DeviceExtension
    {
      get;
      set;
    }
  }
}
