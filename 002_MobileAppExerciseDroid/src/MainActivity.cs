/*
 * Hosts the Xamarin.Forms app on Android and connects it to an outside app whose package is
 * DEX_APP_PKG_NAME. OnCreate locks portrait, initializes the popup, Essentials and Forms
 * libraries, registers a scanner in the FreshIOC container, and starts a JSON Serilog file log. It
 * then loads the Forms App, asks for permissions and registers a receiver for ACTION_DEX_FINISHED
 * broadcasts. A "PerformDexAction" MessagingCenter message from the Forms side reaches launchDEX.
 * launchDEX and the license methods each send an explicit ACTION_SEND intent whose "mode" extra
 * picks the action, and replies come back to MyCustomReceiver.
 */
using Rg.Plugins.Popup;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Core.Content;
using Serilog;
using Serilog.Formatting.Json;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Object = Java.Lang.Object;

namespace MobileAppExercise.Droid
{
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "xrsmobile", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    [Activity(Label = "QUAVITEC Mobile", Icon = "@mipmap/xtreme_logo", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        // String to be used in an intent to DEX for Route Data
        static string SEND_TYPE = "text/dex_route_data";

        // Package name of the DEX app, needed for Intents
        static string DEX_APP_PKG_NAME = "com.vms.android.VersatileDEX";

        // Return Action for DEX status messages, results
        static string ACTION_DEX_FINISHED = "com.vms.android.VersatileDEX.ACTION_DEX_FINISHED";

        // Mode values that we are sending in the launching Intent
        static int ACTION_START_DEX = 0;
        // These values are sent as the int "mode" extra, and the receiving app decides what each
        // number means.
        static int ACTION_LICENSE_REFRESH = 1;
        static int ACTION_START_ACTIVATE = 2;
        static int ACTION_LICENSE_STATUS = 3;

        static int ACTION_SILENT_ACTIVATE = 4;

        App mobileApp;

        IScanner _scanner;

        private Android.Content.BroadcastReceiver mBroadcastReceiver;

        // Holds the most recently created activity, set in OnCreate, so code outside the activity
        // can call its public methods.
        public static MainActivity MainActivityInstance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate so the first layout is already portrait, while
            // AllowLandscape and the Lock methods can change it later.
            RequestedOrientation = ScreenOrientation.Portrait;

            // FormsAppCompatActivity reads these layout resources during base.OnCreate, so they
            // must be assigned first.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Popup.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Forms flags only take effect if set before Forms.Init runs.
            Forms.SetFlags("SwipeView_Experimental");

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            
            mobileApp = new App();
            // The instance is published before LoadApplication, so code run while the Forms app
            // loads can already reach it.
            MainActivityInstance = this;
            
            _scanner = new Scanner_Android();
            // Registering this one instance means every later IScanner resolution from the
            // container returns this same object. It happens before LoadApplication so pages built
            // during loading can resolve it.
            FreshMvvm.FreshIOC.Container.Register<IScanner>(_scanner);

            var externalpath = Backup.GetExternalSdCardPathEx();
            string logger_path = System.IO.Path.Combine(externalpath, "QUAVITEC/logs/log.json");
            var formatter = new Serilog.Formatting.Json.JsonFormatter();
            // The last argument caps the log file at 1024 × 1024 × 1024 = 1,073,741,824 bytes (1
            // GiB), and Verbose lets every event level through.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.File(formatter, logger_path, Serilog.Events.LogEventLevel.Verbose, (1024 * 1024) * 1024).CreateLogger();
           
            LoadApplication(mobileApp);
            // AdjustResize shrinks the window when the soft keyboard opens, so focused fields are
            // not covered.
            Window.SetSoftInputMode(SoftInput.AdjustResize);


            // If fine location or storage is missing, both are requested together under request
            // code 0. Android 11 and later ignore a request that mixes background location with
            // them, so background location is requested alone once they are granted.
            if ((ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted) ||
                (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted))
            {
                    RequestPermissions(new[] {
                        Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
            else if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessBackgroundLocation) != Permission.Granted)
            {
                    RequestPermissions(new[] { Android.Manifest.Permission.AccessBackgroundLocation }, 0);
            }

            // The scanner is switched off at startup, so scanning only happens once other code
            // enables it.
            _scanner.Disable();

            // Register our Dex Action rceceiver
            mBroadcastReceiver = new MyCustomReceiver();
            var intentFilter = new IntentFilter(ACTION_DEX_FINISHED);
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                // Android 13 (API 33) added receiver flags, and Exported lets broadcasts from the
                // other app's process reach this receiver. The cast converts the value to the flag
                // type this overload takes.
                RegisterReceiver(mBroadcastReceiver, intentFilter, (ActivityFlags)ReceiverFlags.Exported);
            }
            else
            {
                RegisterReceiver(mBroadcastReceiver, intentFilter);
            }

            // Only messages sent with Application.Current as sender and the key "PerformDexAction"
            // arrive here. The string payload is passed unchanged as the route data.
            Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application, string>(Xamarin.Forms.Application.Current, "PerformDexAction", (sender, receivedString) =>
            {
                this.launchDEX(receivedString);
                //Handle action from VM, unwrap received data
            });

        }

        protected override void OnDestroy()
        {

            base.OnDestroy();
            // mBroadcastReceiver is only assigned in OnCreate, so this check covers an activity
            // destroyed before that assignment. UnregisterReceiver throws for a receiver that was
            // never registered.
            if (mBroadcastReceiver != null)
            {
                UnregisterReceiver(mBroadcastReceiver);
            }
        }

        public string exampleGetRouteData()
        {
            // Each record is one "KEY value" line ending in CRLF, with asterisks marking quoted
            // values. After the replace below, PRODUCT *140* becomes PRODUCT "140".
            string s = "ROUTE SAMPLE-1\r\n" +
                       "NAME *Sample Route 1*\r\n" +
                       "DUNS 126302830\r\n" +
                       "LOCATION 001\r\n" +
                       "COMM_ID 1122334455\r\n" +
                       "STOP 1\r\n" +
                       "CUST_NUMBER FO112\r\n" +
                       "CUST_DUNS 038176921\r\n" +
                       "CUST_LOCATION 570\r\n" +
                       "CUST_NAME *Some retailer*\r\n" +
                       "CUST_ADDR *123 Any street*\r\n" +
                       "CUST_CITY Seattle\r\n" +
                       "CUST_STATE WA\r\n" +
                       "CUST_ZIP 98020\r\n" +
                       "CUST_PHONE1 555 - 010 - 0100\r\n" +
                       "CUST_PHONE2 555 - 010 - 0199\r\n" +
                       "INVOICE 12 - 34567 - SAMPLE\r\n" +
                       "ORDER_TYPE DELIVERY\r\n" +
                       "PRODUCT *140*\r\n" +
                       "UPC 4242107052\r\n" +
                       "DESC *PEPPER HAM*\r\n" +
                       "QUANT 18\r\n" +
                       "PRICE 11.79\r\n" +
                       "ADJUSTMENT A 51 02 123456789 $ 0.7 / 18 / EA\r\n" +
                       "PRODUCT *150*\r\n" +
                       "UPC 4242107150\r\n" +
                       "DESC *MAPLE HONEY HAM*\r\n" +
                       "QUANT 30\r\n" +
                       "PRICE 11.79\r\n";

            // XRSTD-2405, handle quoting
            s = s.Replace('*', '"');

            return s;
        }

        // SetPackage turns the send into an explicit intent, so no chooser appears. If no activity
        // in that package accepts the type, StartActivity throws ActivityNotFoundException, which
        // is not caught here.
        public void launchDEX(string sData)
        {
            Intent sIntent = new Intent(Intent.ActionSend);
            sIntent.SetType(SEND_TYPE);
            sIntent.SetPackage(DEX_APP_PKG_NAME);
            sIntent.PutExtra("mode", ACTION_START_DEX);
            sIntent.PutExtra(Intent.ExtraText, sData);
            this.StartActivity(sIntent);
        }

        // Sends only the mode, with no text extra. The View parameter is not read.
        public void refreshClientLicense(Android.Views.View v)
        {
            Intent sIntent = new Intent(Intent.ActionSend);
            sIntent.SetType(SEND_TYPE);
            sIntent.SetPackage(DEX_APP_PKG_NAME);
            sIntent.PutExtra("mode", ACTION_LICENSE_REFRESH);
            this.StartActivity(sIntent);
        }

        public void startActivation(Android.Views.View v)
        {
            String activationCSV = GetActivationCSV();
            Intent sIntent = new Intent(Intent.ActionSend);
            sIntent.SetType(SEND_TYPE);
            sIntent.SetPackage(DEX_APP_PKG_NAME);
            // The mode sent here is ACTION_SILENT_ACTIVATE (4), and the CSV travels in the
            // "activation" extra.
            sIntent.PutExtra("mode", ACTION_SILENT_ACTIVATE);
            sIntent.PutExtra("activation", activationCSV);
            this.StartActivity(sIntent);
        }

        public void licenseStatus(Android.Views.View v)
        {
            Intent sIntent = new Intent(Intent.ActionSend);
            sIntent.SetType(SEND_TYPE);
            sIntent.SetPackage(DEX_APP_PKG_NAME);
            sIntent.PutExtra("mode", ACTION_LICENSE_STATUS);
            this.StartActivity(sIntent);
        }

        // NOTE that the Activation CSV string is {accountId},{key},{pool}
        private String GetActivationCSV()
        {
            // The three fields are joined with commas in the order given in the note above.
            String activationCSV = "";
            activationCSV += "<ACCOUNT_ID>";
            activationCSV += ",";
            activationCSV += "<LICENSE_KEY>";
            activationCSV += ",";
            activationCSV += "<POOL_NAME>";
            return activationCSV;
        }

        // Builds the same file sink as OnCreate and replaces the global Serilog logger with it.
        public void InitLogging()
        {
            var externalpath = Backup.GetExternalSdCardPathEx();
            string logger_path = System.IO.Path.Combine(externalpath, "QUAVITEC/logs/log.json");
            var formatter = new Serilog.Formatting.Json.JsonFormatter();
            Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.File(formatter, logger_path, Serilog.Events.LogEventLevel.Verbose, (1024 * 1024) * 1024).CreateLogger();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Essentials must see the result so its pending permission requests can finish. Forms
            // then handles it through the base call.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // HACK: There's an odd bug that makes the Xamarin CollectionView take on the color of the Android
        // theme for SurfaceVariant when it's in 'List' mode and the data being rendered is not empty
        // (either from periodically updated data from the server or from cached data). In theory even after
        // The OnResume event, configuration changes are still not done and the activity's resources will
        // reset to the default config, which in turn loads the proper color values for the app.
        // See https://stackoverflow.com/questions/2795833/changing-android-locale-on-the-fly for a bit more info
        public override Android.Content.Res.Resources Resources
        {
            get
            {
                // Nothing is cached, so every read of Resources builds a default Configuration and
                // applies it to the base resources again before returning them.
                Android.Content.Res.Resources res = base.Resources;
                Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
                config.SetToDefaults();
                res.UpdateConfiguration(config, res.DisplayMetrics);
                return res;
            }
        }

        public void EnableScanning()
        {
        }

        public void DisableScanning()
        {
        }

        public void AllowLandscape()
        {
            // Unspecified lets the system choose the orientation from the sensor and user
            // settings. Because of ConfigChanges, these switches do not restart the activity.
            RequestedOrientation = ScreenOrientation.Unspecified;
        }

        public void LockLandscape()
        {
            RequestedOrientation = ScreenOrientation.Landscape;
        }

        public void LockPortrait()
        {
            RequestedOrientation = ScreenOrientation.Portrait;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {

            // Home is the toolbar's up arrow. Both branches hand the item to the base handler, so
            // the result is always whatever base returns.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                return base.OnOptionsItemSelected(item);
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        // Nested and public so it can read the static ACTION_DEX_FINISHED and be created without
        // an activity reference.
        public class MyCustomReceiver : Android.Content.BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                // The filter already limits the action, and this check also drops any other
                // broadcast that reaches OnReceive.
                if (ACTION_DEX_FINISHED.Equals(intent.Action))
                {
                    HandleIntent(intent);
                }
            }

            public void HandleIntent(Intent intent)
            {
                // Missing int extras come back as the given default. That is 0 for mode and days
                // remaining, and -99 for the three status values, so a sent -99 cannot be told
                // apart from an absent one. Missing string extras come back as null.
                int mode = intent.GetIntExtra("mode", 0);
                int status = intent.GetIntExtra("status", -99);
                int licensestatus = intent.GetIntExtra("lic_status", -99);
                int remaining = intent.GetIntExtra("lic_days_remaining", 0);
                int commstatus = intent.GetIntExtra("comm_status", -99);
                string result = intent.GetStringExtra("results");
                string activity = intent.GetStringExtra("activity");
            }
        }
    }

}
