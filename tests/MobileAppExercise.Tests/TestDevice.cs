using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MobileAppExercise.Tests
{
    /// <summary>
    /// Starts Xamarin.Forms once, as the Android head does, with the app's data folder in a
    /// temporary directory of the test run's own.
    /// </summary>
    static class TestDevice
    {
        static readonly object gate = new object();
        static bool started;

        public static void Start()
        {
            lock (gate)
            {
                if (started) return;
                Environment.SetEnvironmentVariable("XDG_DATA_HOME",
                    Path.Combine(Path.GetTempPath(), "mobileapp-tests-" + Guid.NewGuid().ToString("N")));
                Forms.Init(new Android.App.Activity(), null);
                DeviceScreen.Run(() => new Application());
                started = true;
            }
        }
    }
}
