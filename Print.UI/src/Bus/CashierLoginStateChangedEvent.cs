using Print.Shared.Services.Bus.Events;
namespace Print.UI.Services.Bus
{
  public sealed class CashierLoginStateChangedEvent : BaseEvent
  {
    public CashierLoginStateChangedEvent(object sender, bool isLogin, string uuid = "")
      : base(sender, (int)EventType.CashierLoginStateChanged)
    {
      IsLogin = isLogin;
      Uuid = uuid;
    }

    /// <summary>
    /// User is login in or login out event.
    /// </summary>
    public bool IsLogin
    {
      get;
      private set;
    }

    /// <summary>
    /// UUID of cashier
    /// </summary>
    public string Uuid
    {
      get;
      private set;
    }
  }
}
