// Stand-in for Zebra.Sdk.Printer.Discovery (Zebra Link-OS SDK): Bluetooth printer discovery. The device
// has no radio, so the printers "in range" are the MAC addresses listed one a line in
// <device storage>/bluetooth_printers.txt (a person or a test writes it); each is reported to the
// handler, then DiscoveryFinished. No file, no printers found.
using System;
using System.IO;
using System.Threading.Tasks;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    public class DiscoveredPrinter
    {
        public DiscoveredPrinter(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public interface DiscoveryHandler
    {
        void FoundPrinter(DiscoveredPrinter printer);
        void DiscoveryFinished();
        void DiscoveryError(string message);
    }

    public static class BluetoothDiscoverer
    {
        public static string PrinterListFile => Path.Combine(BluetoothConnection.StorageFolder, "bluetooth_printers.txt");

        /// <summary>Reports on a worker thread, as the library does.</summary>
        public static void FindPrinters(DiscoveryHandler handler)
        {
            Task.Run(() =>
            {
                try
                {
                    if (File.Exists(PrinterListFile))
                    {
                        foreach (var line in File.ReadAllLines(PrinterListFile))
                        {
                            if (line.Trim().Length > 0)
                                handler.FoundPrinter(new DiscoveredPrinter(line.Trim()));
                        }
                    }
                    handler.DiscoveryFinished();
                }
                catch (Exception e)
                {
                    handler.DiscoveryError(e.Message);
                }
            });
        }
    }
}
