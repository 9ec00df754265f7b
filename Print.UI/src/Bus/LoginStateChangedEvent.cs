/*
 * Bus event that reports a login or logout result together with the account and office it refers
 * to.
 */
using System;
using Print.Shared.Services.Bus.Events;
using Print.Shared.Network.Models.Slips;
using Print.Shared.Network.Responses;
using Print.Shared.Network.Models.Login;

namespace Print.UI.Services.Bus
{
  public sealed class LoginStateChangedEvent : BaseNetworkEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    /// <param name="isSuccess">Is operation has been success.</param>
    public LoginStateChangedEvent(object sender, bool isLoginnedIn, bool isSuccess, string uuid, int accountId = 0
      , int officeId = 0) // Means master computer do not set.
      : this(sender, isLoginnedIn, isSuccess, accountId, string.Empty, officeId)
    {
      // Set after the chained constructor runs, because that constructor resets WithUuid to false
      // and leaves Uuid unset.
      Uuid = uuid;
      WithUuid = true;
    }

    /// <summary>
    /// Both constructors end up here. Callers that log in with a UUID get an empty password, and
    /// callers that use this form directly leave Uuid null.
    /// </summary>
    public LoginStateChangedEvent(object sender, bool isLoginnedIn, bool isSuccess, int accountId = 0
      , string password = "", int officeId = 0) // Means master computer do not set.
      : base(EventType.LoginStateChanged, sender, isSuccess)
    {
      IsLoginnedIn = isLoginnedIn;
      AccountId = accountId;
      Password = password;
      OfficeId = officeId;
      TimeStamp = 0;
      Session = string.Empty;
      WithUuid = false;
    }

    public bool WithUuid
    {
      get;
      private set;
    }
    public string Uuid
    {
      get;
      private set;
    }
    public bool IsLoginnedIn
    {
      get;
      private set;
    }
    public int AccountId
    {
      get;
      private set;
    }
    public string Password
    {
      get;
      private set;
    }
    public int OfficeId
    {
      get;
      private set;
    }

    /// <summary>
    /// TimeStamp, Session, Source and IsCardEnabled can be set after construction; until then they
    /// hold 0, an empty string, the default enum value and false.
    /// </summary>
    public ulong TimeStamp
    {
      get;
      set;
    }
    public string Session
    {
      get;
      set;
    }

    public LoginStateSource Source
    {
      get;
      set;
    }

    public bool IsCardEnabled 
    { 
      get; 
      set; 
    }
  }
}
