using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using MobileAppExercise.Droid;
using MobileAppExercise.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileAppExercise.Tests
{
    /// <summary>
    /// The device for the tests: each launch gets a data folder of its own (app data, Properties,
    /// printer files) and starts the head's launcher activity, as the device host does.
    /// </summary>
    static class TestDevice
    {
        public static string DataFolder { get; private set; }

        static void NewDataFolder()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }

        public static void Launch()
        {
            // The app launched before is closed: its scanner stops listening.
            try
            {
                FreshMvvm.FreshIOC.Container.Resolve<IScanner>().Disable();
            }
            catch (Exception)
            {
            }
            NewDataFolder();
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            Com.Vms.Android.VersatileDex.DexApp.Install();
            Forms.Init(new Android.App.Activity(), null);
            var context = Android.App.Application.Context;
            DeviceScreen.Run(() => context.StartActivity(new Intent(context, typeof(SplashActivity))));
            Idle();
        }

        /// <summary>Launches and activates the device against the server stand-in.</summary>
        public static void Activate()
        {
            Launch();
            var login = Assert.IsType<LoginPage>(Top);
            DeviceScreen.Run(() =>
            {
                Application.Current.Properties["tokenUrl"] = StandInServer.Url + "/YOUR_TENANT_ID/oauth2/token";
                Application.Current.Properties["utilityUrl"] = StandInServer.Url + "/api-dev/utility";
                login.FindByName<Entry>("entryActivationCode").Text = "A1";
                login.FindByName<Entry>("entryBaseUrl").Text = StandInServer.Url + "/api/";
                login.FindByName<Entry>("entryServerName").Text = "127.0.0.1";
                login.FindByName<Entry>("entryDbName").Text = "demo";
                login.FindByName<Entry>("entryTruckCode").Text = "T01";
                login.FindByName<Entry>("entryPartnerType").Text = "bh";
                login.FindByName<Syncfusion.XForms.Buttons.SfButton>("btnActivate").SendClicked();
            });
            Idle();
        }

        /// <summary>Activates, then runs Start of Day from the Sync page the app sends the driver to.</summary>
        public static void StartOfDay()
        {
            Activate();
            Answer("OK");
            var sync = Assert.IsType<Sync>(Top);
            var viewModel = (ViewModels.SyncViewModel)sync.BindingContext;
            // As a driver waits for the page to enable its Start of Day button.
            Until(() => viewModel.StartDayEnabled);
            DeviceScreen.Run(() => viewModel.StartDayCommand.Execute(null));
            Idle();
            Assert.Equal("Start of Day complete.", DeviceScreen.Alert?.Message);
            Answer("OK");
        }

        public static Page Top => DeviceScreen.TopPage;

        /// <summary>Waits for what the screen shows to meet the condition, as a person waits to see it.</summary>
        public static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !DeviceScreen.Run(condition); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            Assert.True(DeviceScreen.Run(condition), "The screen never showed what was waited for.");
            Idle();
        }

        public static void Idle() => Assert.True(DeviceScreen.WaitIdle(TimeSpan.FromSeconds(30)), "The app did not settle.");

        /// <summary>Answers the alert on screen and waits for what follows.</summary>
        public static void Answer(string button)
        {
            Assert.NotNull(DeviceScreen.Alert);
            DeviceScreen.Alert.Answer(button);
            Idle();
        }

        public static T Query<T>(Func<ItemsRepository, Task<T>> query) => DeviceScreen.Run(() => query(App.ItemRepo));
    }
}
