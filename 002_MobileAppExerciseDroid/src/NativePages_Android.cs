using MobileAppExercise.Droid;
using MobileAppExercise.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(NativePages_Android))]
namespace MobileAppExercise.Droid
{
    /// <summary>
    /// The installed app's version and the screen orientation of MainActivity.
    /// </summary>
    public class NativePages_Android : INativePages
    {
        // No activity-indicator of the platform is used: StartAc and EndAc leave the screen as it is.
        public void StartAc()
        {
        }

        public void EndAc()
        {
        }

        public void AllowLandscape()
        {
            MainActivity.MainActivityInstance?.AllowLandscape();
        }

        public void LockLandscape()
        {
            MainActivity.MainActivityInstance?.LockLandscape();
        }

        public void LockPortrait()
        {
            MainActivity.MainActivityInstance?.LockPortrait();
        }

        public string GetCurrentAndroidVersion()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
