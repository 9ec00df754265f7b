using System;
using Print.Shared.Services.Bus.Events;
namespace Print.UI.Services.Bus
{
  public class ShowSettingsEvent : BaseEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    public ShowSettingsEvent(object sender)
          : base(sender, (int)EventType.ShowSettings)
    {
    }
  }
}
