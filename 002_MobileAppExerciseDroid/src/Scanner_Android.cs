using System;
using Android.Content;
using Xamarin.Forms;

namespace MobileAppExercise.Droid
{
    /// <summary>
    /// The device's barcode scanner, set up (DataWedge) to send each scan as a broadcast intent:
    /// action ScanAction, the barcode in the extra DataExtra and its symbology in LabelTypeExtra.
    /// While enabled, each scan is raised on the UI thread as OnScanDataCollected.
    /// </summary>
    public class Scanner_Android : IScanner
    {
        public const string ScanAction = "com.quavitec.mobile.SCAN";
        public const string DataExtra = "com.symbol.datawedge.data_string";
        public const string LabelTypeExtra = "com.symbol.datawedge.label_type";

        // DataWedge API: the soft trigger.
        const string ApiAction = "com.symbol.datawedge.api.ACTION";
        const string SoftScanTrigger = "com.symbol.datawedge.api.SOFT_SCAN_TRIGGER";

        readonly ScanReceiver receiver;
        bool enabled;
        ZebraScannerConfig config = new ZebraScannerConfig { IsUPCE0 = true, IsUPCE1 = true };

        public event EventHandler<StatusEventArgs> OnScanDataCollected;
        public event EventHandler<string> OnStatusChanged;

        public Scanner_Android()
        {
            receiver = new ScanReceiver(this);
        }

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            Android.App.Application.Context.RegisterReceiver(receiver, new IntentFilter(ScanAction));
            OnStatusChanged?.Invoke(this, "Scanner enabled");
        }

        public void Disable()
        {
            if (!enabled)
                return;
            enabled = false;
            Android.App.Application.Context.UnregisterReceiver(receiver);
            OnStatusChanged?.Invoke(this, "Scanner disabled");
        }

        /// <summary>Starts one read, as pressing the trigger does.</summary>
        public void Read()
        {
            var intent = new Intent(ApiAction);
            intent.PutExtra(SoftScanTrigger, "START_SCANNING");
            Android.App.Application.Context.SendBroadcast(intent);
            OnStatusChanged?.Invoke(this, "Waiting for scan");
        }

        public void SetConfig(IScannerConfig a_config)
        {
            if (a_config is ZebraScannerConfig zebraConfig)
                config = zebraConfig;
        }

        void Scanned(string data, string labelType)
        {
            // Disabled decoders (UPC-E0/UPC-E1) do not read their labels.
            if ((labelType == "LABEL-TYPE-UPCE0" && !config.IsUPCE0) || (labelType == "LABEL-TYPE-UPCE1" && !config.IsUPCE1))
                return;
            Device.BeginInvokeOnMainThread(() => OnScanDataCollected?.Invoke(this, new StatusEventArgs { Data = data }));
        }

        class ScanReceiver : BroadcastReceiver
        {
            readonly Scanner_Android scanner;

            public ScanReceiver(Scanner_Android scanner)
            {
                this.scanner = scanner;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (ScanAction.Equals(intent.Action))
                    scanner.Scanned(intent.GetStringExtra(DataExtra), intent.GetStringExtra(LabelTypeExtra));
            }
        }
    }
}
