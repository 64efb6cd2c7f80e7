/*
 * Classifies a Zebra SDK DiscoveredPrinter by connection kind: Bluetooth, USB direct or USB
 * driver.
 */
using Zebra.Sdk.Printer.Discovery;

namespace MobileAppExercise
{
    public interface IPrinterHelper
    {
        bool IsBluetoothPrinter(DiscoveredPrinter printer);

        bool IsUsbDirectPrinter(DiscoveredPrinter printer);

        bool IsUsbDriverPrinter(DiscoveredPrinter printer);
    }
}
