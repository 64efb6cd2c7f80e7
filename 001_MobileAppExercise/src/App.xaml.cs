/*
 * Starts the application: the constructor copies a bundled SQLite file to local storage when none
 * is there, records the running app version in persisted properties, builds the shared
 * ItemsRepository and opens the login page. When OnStart runs on the first launch after an update,
 * but not the first launch ever, UpdateControl copies saved properties into the Control table
 * through that repository, so the constructor must have set ItemRepo first. A second database,
 * PrintStationDatabase, is created lazily in its own folder under local application data. Serilog
 * records page appearances, sleep and resume, and OnSleep replaces the global logger with a JSON
 * file logger under the path Backup.GetExternalSdCardPathEx returns.
 */
using FreshMvvm;
using MobileAppExercise.Models;
using MobileAppExercise.Services;
using MobileAppExercise.ViewModels;
using MobileAppExercise.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using XamarinPrintStation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.Licensing;
using SQLite;
using System.Text;
using System.Threading.Tasks;
using Serilog;
using Serilog.Events;

using Serilog.Formatting.Json;

using System.Net.Http.Headers;


namespace MobileAppExercise
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Backing field for Database; it stays null until that getter is first read.
        /// </summary>
        private static PrintStationDatabase database;

        /// <summary>
        /// Recomputed on every read from the fixed file name, so the copy, the version check and
        /// ItemsRepository all use the same path.
        /// </summary>
        private string dbPath
        {
            get
            {
                return FileAccessHelper.GetLocalFilePath("manchego.db3");
            }
        }

        /// <summary>
        /// Set once in the constructor; UpdateControl reads it, so it must be assigned before
        /// OnStart runs.
        /// </summary>
        public static ItemsRepository ItemRepo { get; private set; }
        /// <summary>
        /// Filled from the saved "truckCode" property in UpdateControl, only on the first launch
        /// after an update.
        /// </summary>
        public static string TruckCode { get; set; }
        public static AppShellViewModel shellModel { get; set; }
        /// <summary>
        /// Shows an alert and plays the sound through the platform IDisplayAlert service; being
        /// async void, a caller cannot await it or catch its exceptions.
        /// </summary>
        public async void FirstLaunch()
        {
            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "Not first launch");
        }
        public async void SecondLaunch()
        {
            await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Attention", "DB updated");
        }
        /// <summary>
        /// Async void, so the constructor moves on without waiting for the properties to be
        /// written.
        /// </summary>
        public async void SaveProps()
        {
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        public static string LogPath { get; set; }



        public App()
        {
            // Every page that appears is logged through OnPageAppearing.
            Application.Current.PageAppearing += OnPageAppearing;

            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            // Set before InitializeComponent so the XAML loaded next can use the experimental
            // brush API.
            Device.SetFlags(new[] { "Brush_Experimental" });

            InitializeComponent();
            var assembly = typeof(App).GetTypeInfo().Assembly;
            // The bundled database is read as an embedded resource stream, named by the default
            // namespace plus the file name.
            var manchego = assembly.GetManifestResourceStream("MobileAppExercise.manchego.db3");

            // The bundled copy is written only when no local file exists, so data saved on earlier
            // runs is kept across ordinary starts.
            if (!File.Exists(dbPath))
            {
                var create = File.Create(dbPath);
                // Rewinds the stream so the whole resource is copied from its first byte.
                manchego.Seek(0, System.IO.SeekOrigin.Begin);
                manchego.CopyTo(create);
                create.Close();
            }
            manchego.Dispose();

            // The native service supplies the version string that is compared with the one stored
            // on the last run.
            string currentAppVersion = DependencyService.Get<INativePages>().GetCurrentAndroidVersion();

            // On the first run no version is stored yet, so it is only recorded and the database
            // file is left as copied above.
            if (!(Xamarin.Forms.Application.Current.Properties.ContainsKey("currentAppVersion")))
            {
                Xamarin.Forms.Application.Current.Properties["currentAppVersion"] = currentAppVersion;
                SaveProps();
            }
            else if (Xamarin.Forms.Application.Current.Properties["currentAppVersion"].ToString() != currentAppVersion)
            {
                var create = File.Create(dbPath);
                manchego.Seek(0, System.IO.SeekOrigin.Begin);
                manchego.CopyTo(create);
                create.Close();
                Xamarin.Forms.Application.Current.Properties["currentAppVersion"] = currentAppVersion;
                SaveProps();
            }

            // Created after the file step above, so the repository opens the prepared file.
            ItemRepo = new ItemsRepository(dbPath);

            var db = new SQLiteAsyncConnection(dbPath);

            Backup.GetExternalSdCardPathEx();
            
                     
            // Registers the code-page encodings so that Encoding.GetEncoding can resolve legacy
            // code pages, which the base runtime does not include.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Wrapping LoginPage in a NavigationPage lets later pages be pushed onto a navigation
            // stack.
            MainPage = new NavigationPage(new LoginPage());
        }

        /// <summary>
        /// Runs only on the first launch of a new version after an earlier install. It gathers each
        /// saved property into one Control record, inserts that record when the Control table is
        /// empty and otherwise updates it.
        /// </summary>
        async Task UpdateControl()
        {
            // Check if this version of app is run for the first time after an update.
            if (!VersionTracking.IsFirstLaunchEver && VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                // Any setting with no saved property keeps the default value of its Control field.
                Control control = new Control();
                
                // Check if there is activation code saved in property.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("activationCode") && Xamarin.Forms.Application.Current.Properties["activationCode"] != null)
                {
                    control.activationCode = Xamarin.Forms.Application.Current.Properties["activationCode"].ToString();
                }

                // Check if there is server name saved in property.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("serverName") && Xamarin.Forms.Application.Current.Properties["serverName"] != null)
                {
                    control.ServerName = Xamarin.Forms.Application.Current.Properties["serverName"].ToString();
                }

                // Check if there is db name saved in property.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("dbName") && Xamarin.Forms.Application.Current.Properties["dbName"] != null)
                {
                    control.DbName = Xamarin.Forms.Application.Current.Properties["dbName"].ToString();
                }

                // Check if there is truck code saved in property.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("truckCode") && Xamarin.Forms.Application.Current.Properties["truckCode"] != null)
                {
                    control.TruckCode = Xamarin.Forms.Application.Current.Properties["truckCode"].ToString();
                    TruckCode = control.TruckCode;
                }


                // Check if there is partner type saved in property.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("partnerType") && Xamarin.Forms.Application.Current.Properties["partnerType"] != null)
                {
                    control.partnerType = Xamarin.Forms.Application.Current.Properties["partnerType"].ToString();
                }

                // Check if there is logo zpl saved in property.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("logoZPL") && Xamarin.Forms.Application.Current.Properties["logoZPL"] != null)
                {
                    control.logoZPL = Xamarin.Forms.Application.Current.Properties["logoZPL"].ToString();
                }

                // Check if there is mac address saved in property.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("macAddress") && Xamarin.Forms.Application.Current.Properties["macAddress"] != null)
                {
                    control.MacAddress = Xamarin.Forms.Application.Current.Properties["macAddress"].ToString();
                }

                // Convert.ToBoolean throws FormatException for text other than "True" or "False",
                // ignoring case; the catch discards it, so the fields that follow in this block
                // keep their defaults.
                try
                {
                    // Check if there is signature required saved in property.
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("signatureRequired") && Xamarin.Forms.Application.Current.Properties["signatureRequired"] != null)
                    {
                        control.SignatureRequired = Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["signatureRequired"].ToString());
                    }

                    // Check if there is print logo saved in property.
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("printLogo") && Xamarin.Forms.Application.Current.Properties["printLogo"] != null)
                    {
                        control.PrintLogo = Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["printLogo"].ToString());
                    }

                    // Check if there is order view saved in property.
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("orderView") && Xamarin.Forms.Application.Current.Properties["orderView"] != null)
                    {
                        control.OrderView = Xamarin.Forms.Application.Current.Properties["orderView"].ToString();
                    }
                }
                catch
                {
                    
                }


                // Check if there is data in the control.
                if ((await ItemRepo.GetControlData()).Count == 0)
                {
                    // No data in the control, insert row.
                    await ItemRepo.InsertControlAsync(control);
                }
                else
                {
                    // There is data in the control, update the data.
                    await ItemRepo.UpdateControlAsync(control);
                }
            }
        }

        /// <summary>
        /// Logs the page's type name as the structured property Page, so log events can be filtered
        /// by page.
        /// </summary>
        private void OnPageAppearing(object sender, Page e)
        {
            Log.Information("Entered {Page}", e.GetType().Name);
        }

        /// <summary>
        /// Created on first read in LocalApplicationData/Print Station/PrintStation.db3, with the
        /// folder made if needed; later reads return the same instance.
        /// </summary>
        public static PrintStationDatabase Database
        {
            get
            {
                if (database == null)
                {
                    string folderPath = Path.Combine(

                    System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.LocalApplicationData),
                               "Print Station");

                    // If the directory doesn't exist, create it
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    
                    database = new PrintStationDatabase(
                          System.IO.Path.Combine(folderPath, "PrintStation.db3"));
                }
                return database;
            }
        }

        /// <summary>
        /// Async void override, so the framework does not wait for UpdateControl to finish before
        /// going on.
        /// </summary>
        protected override async void OnStart()
        {
            await UpdateControl();
        }

        /// <summary>
        /// Closes and flushes the current logger, then starts a new one writing JSON to
        /// QUAVITEC/logs/log.json on the external card.
        /// </summary>
        protected override void OnSleep()
        {
            Serilog.LoggerConfiguration lconf;
            Log.Information("App sleep");
            // Flushes buffered events to the current sinks before Log.Logger is replaced below.
            Log.CloseAndFlush();
            lconf = new LoggerConfiguration();
            JsonFormatter formatter;
            formatter = new Serilog.Formatting.Json.JsonFormatter();

            string extDir = Backup.GetExternalSdCardPathEx();
            string logFilePath = System.IO.Path.Combine(extDir, "QUAVITEC/logs/log.json");
            // 1073741824 bytes is 1024 × 1024 × 1024, or 1 GiB; rolling is not enabled, so once
            // the file reaches that size, later events are not written to it.
            Log.Logger = lconf.WriteTo.File(formatter, logFilePath, fileSizeLimitBytes: 1073741824).CreateLogger();
        }

        protected override void OnResume()
        {
            // Written to whichever logger OnSleep last installed.
            Log.Information("App resume");
        }
    }
}
