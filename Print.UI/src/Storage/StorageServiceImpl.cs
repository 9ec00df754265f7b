/*
 * Keeps slips in one XML file under a Slips root. The whole file is reloaded for every read and
 * rewritten after every change, all under one lock so calls from several threads do not
 * interleave. Writes go through change, which loads, runs the edit on the root and saves.
 * GetNextSlip picks the first slip in file order that has the wanted state, account and office. A
 * missing file reads as an empty Slips root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Print.Shared.Network.Models.Slips;

namespace Print.UI.Services.Storage
{
  /// <summary>
  /// The slip store: one XML file at DatabasePath, each slip with its account and office, in the order stored.
  /// </summary>
  public sealed class StorageServiceImpl : BaseClientService<StorageServiceImpl>, IStorageService
  {
    private readonly object mLock = new object();

    public string DatabasePath { get; set; }

    public void AddSlip(SlipItem item, int accountId, int officeId)
    {
      AddSlipsRange(new[] { item }, null, accountId, officeId);
    }

    public void AddSlipsRange(IEnumerable<SlipItem> items, IEnumerable<SlipItem> reprintItems, int accountId, int officeId)
    {
      change(root =>
      {
        // A new slip whose Id is already stored is skipped, so adding the same slip twice keeps
        // the first copy and its state.
        foreach (var item in items ?? Enumerable.Empty<SlipItem>())
          if (find(root, item.Id) == null)
            root.Add(toElement(item, item.State, accountId, officeId));
        // A reprint replaces any stored slip with the same Id by a fresh one in Received state,
        // placed at the end, so it queues behind the slips already waiting.
        foreach (var item in reprintItems ?? Enumerable.Empty<SlipItem>())
        {
          find(root, item.Id)?.Remove();
          root.Add(toElement(item, SlipState.Received, accountId, officeId));
        }
      });
    }

    public void UpdateSlip(SlipItem item)
    {
      change(root => find(root, item.Id)?.SetAttributeValue("State", item.State));
    }

    public void DeleteAllSlips()
    {
      change(root => root.RemoveNodes());
    }

    public SlipItem GetNextSlip(SlipState state, int accountId, int officeId)
    {
      lock (mLock)
      {
        var slip = load().Root.Elements().FirstOrDefault(e => (string)e.Attribute("State") == state.ToString() &&
          (int)e.Attribute("AccountId") == accountId && (int)e.Attribute("OfficeId") == officeId);
        if (slip == null)
          return null;
        return new SlipItem
        {
          Id = (ulong)slip.Attribute("Id"), State = state,
          IsScale = (bool)slip.Attribute("IsScale"), Url = (string)slip.Attribute("Url")
        };
      }
    }

    public void ResetSlips()
    {
      change(root =>
      {
        // Slips left in Printing go back to Received so that GetNextSlip can hand them out again.
        foreach (var slip in root.Elements().Where(e => (string)e.Attribute("State") == SlipState.Printing.ToString()))
          slip.SetAttributeValue("State", SlipState.Received);
      });
    }

    private XDocument load()
    {
      return File.Exists(DatabasePath) ? XDocument.Load(DatabasePath) : new XDocument(new XElement("Slips"));
    }

    private void change(Action<XElement> action)
    {
      lock (mLock)
      {
        var doc = load();
        action(doc.Root);
        // The folder is made before the save; GetFullPath lets a bare file name resolve against
        // the current directory, where GetDirectoryName alone would give an empty string.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DatabasePath)));
        doc.Save(DatabasePath);
      }
    }

    private static XElement find(XElement root, ulong id)
    {
      return root.Elements().FirstOrDefault(e => (ulong)e.Attribute("Id") == id);
    }

    private static XElement toElement(SlipItem item, SlipState state, int accountId, int officeId)
    {
      return new XElement("Slip", new XAttribute("Id", item.Id), new XAttribute("State", state),
        new XAttribute("IsScale", item.IsScale), new XAttribute("Url", item.Url ?? ""),
        new XAttribute("AccountId", accountId), new XAttribute("OfficeId", officeId));
    }
  }
}
