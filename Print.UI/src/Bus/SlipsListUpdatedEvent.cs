using System;
using System.Collections.Generic;
using Print.Shared.Services.Bus.Events;
using Print.Shared.Network.Models.Slips;
using Print.Shared.Network.Responses;
using Print.Shared.Network.Models.Login;

namespace Print.UI.Services.Bus
{
  public sealed class SlipsListUpdatedEvent : BaseEvent
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> Event sender.</param>
    /// <param name="isSuccess">Is operation has been success.</param>
    /// <param name="slips">Result slips list.</param>
    /// <param name="reprintSlips">Result reprint slips list.</param>
    public SlipsListUpdatedEvent(object sender, bool isSuccess, IEnumerable<SlipItem> slips, IEnumerable<SlipItem> reprintSlips)
      : base(sender, (int)EventType.SlipsListUpdated)
    {
      IsSuccess = isSuccess;
      Slips = slips;
      ReprintSlips = reprintSlips;
    }

    /// <summary>
    /// Is operation success.
    /// </summary>
    public bool IsSuccess
    {
      get;
      private set;
    }

    /// <summary>
    /// If operation is failed this is reason.
    /// </summary>
    public NetworkErrorReason ErrorReason
    {
      get;
      set;
    }

    /// <summary>
    /// Result slips list.
    /// </summary>
    public IEnumerable<SlipItem> Slips
    {
      get;
      private set;
    }

    /// <summary>
    /// Result reprint slips list.
    /// </summary>
    public IEnumerable<SlipItem> ReprintSlips
    {
      get;
      private set;
    }
  }
}
