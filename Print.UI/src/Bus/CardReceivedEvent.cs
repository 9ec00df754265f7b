using System;
using Print.Shared.Services.Bus.Events;
using Print.UI.Services.AuthDevice;
using Print.UI.Services;
namespace Print.UI.Services.Bus
{
  public class CardReceivedEvent : BaseEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    /// <param name="device">RFID auth device what is generate event.</param>
    /// <param name="isInserted">Is card inserted or removed.</param>
    /// <param name="data">Data received from card.</param>
    public CardReceivedEvent(object sender, AuthDeviceInfo device, bool isInserted, byte[] data)
      : base(sender, (int)EventType.CardReceived)
    {
      Device = device;
      IsInserted = isInserted;
      Data = data;
    }

    /// <summary>
    /// Device generated card received event.
    /// </summary>
    public AuthDeviceInfo Device
    {
      get;
      private set;
    }

    /// <summary>
    /// Is card inserted or removed.
    /// </summary>
    public bool IsInserted
    {
      get;
      private set;
    }

    /// <summary>
    /// Data that received from card.
    /// </summary>
    public byte[] Data
    {
      get;
      private set;
    }
  }
}
