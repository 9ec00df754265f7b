/*
 * The server's reply to GetSlips. Either list is null when the reply leaves it out.
 */
using System.Collections.Generic;
using Print.Shared.Network.Models.Slips;

namespace Print.Shared.Network.Responses
{
    public sealed class SlipsResponse
    {
        public bool IsSuccess { get; set; }
        public List<SlipItem> Slips { get; set; }
        public List<SlipItem> ReprintSlips { get; set; }
    }
}
