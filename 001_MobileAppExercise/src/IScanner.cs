/*
 * Barcode scanner abstraction. OnScanDataCollected carries the scan text in StatusEventArgs.Data,
 * and OnStatusChanged carries a status string. SetConfig takes the empty IScannerConfig marker.
 * ZebraScannerConfig adds two UPC-E flags, and the Plugin.Scanner.Zebra subclass reuses that name
 * without changes.
 */
using System;
namespace MobileAppExercise
{
    public interface IScanner
    {
        event EventHandler<StatusEventArgs> OnScanDataCollected;
        event EventHandler<string> OnStatusChanged;

        void Read();

        void Enable();

        void Disable();

        void SetConfig(IScannerConfig a_config);
    }
}

namespace MobileAppExercise
{
    public class StatusEventArgs : EventArgs
    {
        public string Data { get; set; }
    }

    public interface IScannerConfig
    {
    }

    public class ZebraScannerConfig : IScannerConfig
    {
        public bool IsUPCE0 { get; set; }
        public bool IsUPCE1 { get; set; }
    }
}

namespace Plugin.Scanner.Zebra
{
    public class ZebraScannerConfig : MobileAppExercise.ZebraScannerConfig
    {
    }
}
