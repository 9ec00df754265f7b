/*
 * Bus event that carries only its sender, under the ConfigurationChanged event type.
 */
using Print.Shared.Services.Bus.Events;
namespace Print.UI.Services.Bus
{
  public class ConfigurationChangedEvent : BaseEvent
  {
    public ConfigurationChangedEvent(object sender)
      : base(sender, (int)EventType.ConfigurationChanged)
    {
    }
  }
}
