// Stand-in for Android.Content.PM (Mono.Android): permissions, configuration changes, screen
// orientations and the package manager's version information of the installed app.
using System;
using System.Reflection;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public long LongVersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The installed app's version: that of the program running it (the entry assembly), as
        /// an update installs a new build.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var version = (Assembly.GetEntryAssembly() ?? typeof(PackageManager).Assembly).GetName().Version;
            return new PackageInfo { PackageName = packageName, VersionName = version.ToString(), LongVersionCode = version.Major };
        }
    }
}
