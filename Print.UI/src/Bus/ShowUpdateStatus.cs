using System;
using Print.Shared.Services.Bus.Events;
namespace Print.UI.Services.Bus
{
  public sealed class ShowUpdateStatus : BaseEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    public ShowUpdateStatus(object sender)
          : base(sender, (int)EventType.ShowUpdateStatus)
    {
    }
  }
}
