using Print.Shared.Services.Bus.Events;
using Print.Shared.Network.Models.Login;

namespace Print.UI.Services.Bus
{
  public abstract class BaseNetworkEvent : BaseEvent
  {
    protected BaseNetworkEvent(EventType type, object sender, bool isSuccess)
      : base(sender, (int)type)
    {
      IsSuccess = isSuccess;
    }

    /// <summary>
    /// Is operation success.
    /// </summary>
    public bool IsSuccess
    {
      get;
      private set;
    }

    /// <summary>
    /// If operation is failed this is reason.
    /// </summary>
    public NetworkErrorReason ErrorReason
    {
      get;
      set;
    }
  }
}
