using System;
using Print.Shared.Services.Bus.Events;
namespace Print.UI.Services.Bus
{
  public class ExitApplicationEvent : BaseEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    public ExitApplicationEvent(object sender)
          : base(sender, (int)EventType.ExitApplication)
    {
    }
  }
}
