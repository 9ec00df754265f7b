/*
 * Service contract that exposes only settable cashier enabled and waiting flags.
 */
using Print.Shared.Common.Service;

namespace Print.UI.Services.Cashier
{
    public interface ICashierService : IService
    {
        bool IsEnabled { get; set; }
        bool IsWaiting { get; set; }
    }
}
