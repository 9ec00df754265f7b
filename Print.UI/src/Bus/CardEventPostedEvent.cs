using System;
using Print.Shared.Services.Bus.Events;
using Print.Shared.Network.Models.Slips;
using Print.Shared.Network.Responses;
using Print.Shared.Network.Models.Login;

namespace Print.UI.Services.Bus
{
  public sealed class CardEventPostedEvent : BaseNetworkEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    /// <param name="isSuccess">Is operation has been success.</param>
    public CardEventPostedEvent(object sender, bool isSuccess)
      : base(EventType.CardEventPosted, sender, isSuccess)
    {
    }
  }
}
