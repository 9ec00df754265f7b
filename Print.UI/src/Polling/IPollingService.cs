/*
 * Service contract for polling that can be switched on or off, with a settable timeout.
 */
using System;
using Print.Shared.Common.Service;
using Print.UI.Services.Bus.NetworkEvents;

namespace Print.UI.Services.Polling
{
    public interface IPollingService : IService
    {
        bool Enabled { get; set; }
        TimeSpan Timeout { get; set; }
    }
}
