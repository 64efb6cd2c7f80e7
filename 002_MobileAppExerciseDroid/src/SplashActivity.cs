using Android.App;
using Android.Content;
using Android.OS;

namespace MobileAppExercise.Droid
{
    /// <summary>
    /// The launcher: shows the splash theme while MainActivity starts, then finishes so that Back
    /// does not return to it.
    /// </summary>
    [Activity(Label = "QUAVITEC Mobile", Icon = "@mipmap/xtreme_logo", Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnResume()
        {
            base.OnResume();
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();
        }
    }
}
