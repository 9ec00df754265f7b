/*
 * Service contract that scans for printers, lists them, finds one by id and sends print requests.
 */
using System.Collections.Generic;
using Print.Shared.Common.Service;

namespace Print.UI.Services.PrintDevice
{
    public interface IPrintDeviceService : IService
    {
        PrintDevice GetPrintDevice(string id);
        IEnumerable<PrintDevice> Devices { get; }

        void ScanDevices();
        void Print(PrintRequest printRequest);
    }
}
