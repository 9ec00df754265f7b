using System.Collections.Generic;
using Print.Shared.Network.Models.Slips;

namespace Print.UI.Services.Storage
{
  public sealed class StorageServiceImpl : BaseClientService<StorageServiceImpl>, IStorageService
  {
    public string DatabasePath { get; set; }

    public void AddSlip(SlipItem item, int accountId, int officeId)
    {
    }

    public void AddSlipsRange(IEnumerable<SlipItem> items, IEnumerable<SlipItem> reprintItems, int accountId, int officeId)
    {
    }

    public void UpdateSlip(SlipItem item)
    {
    }

    public void DeleteAllSlips()
    {
    }

    public SlipItem GetNextSlip(SlipState state, int accountId, int officeId)
    {
      return null;
    }

    public void ResetSlips()
    {
    }
  }
}
