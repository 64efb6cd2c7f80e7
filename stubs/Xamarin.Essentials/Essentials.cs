// Stand-in for Xamarin.Essentials (the served package's netstandard build throws for every
// platform call): the members the app calls, backed by files in the app's data folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The activity hand-over of the Android build. This device grants every permission when it is
    /// asked, so there is no pending request to complete.
    /// </summary>
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create); }
        }
    }

    public static class AppInfo
    {
        public static string VersionString =>
            (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version.ToString();
    }

    /// <summary>
    /// Keeps the versions that have run, one a line, in versions.txt of the data folder; the
    /// current launch is recorded on first use.
    /// </summary>
    public static class VersionTracking
    {
        static bool? firstEver, firstForCurrent;

        static void Track()
        {
            if (firstEver.HasValue) return;
            var file = Path.Combine(FileSystem.AppDataDirectory, "versions.txt");
            var seen = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            firstEver = seen.Length == 0;
            firstForCurrent = !seen.Contains(AppInfo.VersionString);
            if (firstForCurrent.Value) File.AppendAllLines(file, new[] { AppInfo.VersionString });
        }

        public static bool IsFirstLaunchEver { get { Track(); return firstEver.Value; } }

        public static bool IsFirstLaunchForCurrentVersion { get { Track(); return firstForCurrent.Value; } }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    /// <summary>The device is always online: the servers it talks to run on this machine.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public struct DisplayInfo
    {
        public double Density { get; set; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo { Density = 1 };
    }

    public static class Launcher
    {
        /// <summary>The device has no browser: the address is shown on its screen.</summary>
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("Launcher: " + uri);
            return Task.CompletedTask;
        }
    }
}
