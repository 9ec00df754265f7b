/*
 * Turns an update item received from the server into a bus event that holds the local version, the
 * parsed remote version, the download path and whether the update is immediate or delayed.
 */
using System;
using Print.Shared.Common.Generics;
using Print.Shared.Network.Models.Login;
using Print.Shared.Network.Responses;
using Print.Shared.Services.Bus.Events;

namespace Print.UI.Services.Bus.NetworkEvents
{
  public sealed class UpdatesReceivedEvent : BaseNetworkEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    /// <param name="isSuccess">Is operation has been success.</param>
    /// <param name="appVersion">Local version.</param>
    /// <param name="result">Update item received from server.</param>
    public UpdatesReceivedEvent(object sender, bool isSuccess, Version appVersion, UpdateItem result)
      : base(EventType.UpdatesReceived, sender, isSuccess)
    {
      // On failure, result is not read and every property keeps its default: null versions and
      // path, and the default UpdateType. On success, result must not be null.
      if (isSuccess)
      {
        LocalVersion = appVersion;
        RemoteVersion = getVersion(result.RemoteVersion);
        RemotePath = result.RemotePath;
        // The comparison ignores case, so "Delayed" and "DELAYED" both give Delayed; any other
        // text, including null, gives Now.
        if (string.Equals(result.UpdateType, "delayed", StringComparison.InvariantCultureIgnoreCase))
          UpdateType = UpdateType.Delayed;
        else
          UpdateType = UpdateType.Now;
      }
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

    /// <summary>
    /// Returns null instead of throwing for bad input. For example, "2.1.0" gives version 2.1.0,
    /// while "" or "abc" gives null.
    /// </summary>
    private Version getVersion(string version)
    {
      try
      {
        if (string.IsNullOrEmpty(version))
          return null;

        Version result = null;
        return Version.TryParse(version, out result) ? result : null;
      }
      catch (Exception e)
      {
        Singleton<Shared.Log.Logger>.Instance.Warn("Failed to parse version", version);
        Singleton<Shared.Log.Logger>.Instance.Warn("Exception", e);

        return null;
      }
    }
  }
}
