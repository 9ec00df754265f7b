/*
 * Service contract for the local slip database at a settable path: it adds, updates, deletes and
 * resets slips, and returns the next slip in a given state for an account and office.
 */
using Print.Shared.Common.Service;
using Print.Shared.Network.Models.Slips;
using System.Collections.Generic;

namespace Print.UI.Services.Storage
{
    public interface IStorageService : IService
    {
        string DatabasePath { get; set; }

        void AddSlip(SlipItem item, int accountId, int officeId);
        /// <summary>
        /// Takes new slips and reprint slips as separate sequences, both stored under one account
        /// and office.
        /// </summary>
        void AddSlipsRange(IEnumerable<SlipItem> item, IEnumerable<SlipItem> reprintItems, int accountId, int officeId);
        void UpdateSlip(SlipItem item);
        void DeleteAllSlips();
        SlipItem GetNextSlip(SlipState state, int accountId, int officeId);
        void ResetSlips();
    }
}
