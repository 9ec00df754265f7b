using System;
using Print.Shared.Network.Models.Login;
using Print.Shared.Network.Responses;
using Print.Shared.Services.Bus.Events;

namespace Print.UI.Services.Bus.NetworkEvents
{
  public sealed class UpdatesDataReceivedEvent : BaseNetworkEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    /// <param name="isSuccess">Is operation has been success.</param>
    /// <param name="local">Local version.</param>
    /// <param name="remote">Remote version.</param>
    /// <param name="remotePath">Remote path of the update.</param>
    /// <param name="updateType">Updates time.</param>
    public UpdatesDataReceivedEvent(object sender, bool isSuccess, Version local, Version remote, string remotePath, UpdateType updateType)
      : base(EventType.UpdatesDataReceived, sender, isSuccess)
    {
      LocalVersion = local;
      RemoteVersion = remote;
      RemotePath = remotePath;
      UpdateType = updateType;
    }

    /// <summary>
    /// Updates time.
    /// </summary>
    /// <value>Can be <see cref="Print.UI.Services.Bus.NetworkEvents.UpdateType.Now"/> or <see cref="Print.UI.Services.Bus.NetworkEvents.UpdateType.Delayed"/>.</value>
    public UpdateType UpdateType
    {
      get;
      private set;
    }

    public Version LocalVersion
    {
      get;
      private set;
    }

    public Version RemoteVersion
    {
      get;
      private set;
    }

    public string RemotePath
    {
      get;
      private set;
    }
  }
}
