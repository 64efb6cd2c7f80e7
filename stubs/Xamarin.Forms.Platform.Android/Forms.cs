// Stand-in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android): Init, which makes Xamarin.Forms
// usable on this headless Android device, and SetFlags.
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Sets Device.PlatformServices (Android, one UI thread), registers the system resources
        /// and the Application.Properties file in DependencyService, and starts delivering page
        /// alerts to DeviceScreen. Calling it again (a new activity) keeps the same UI thread.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertyStore>();
            DeviceScreen.Listen();
        }

        public static void SetFlags(params string[] flags)
        {
            Device.SetFlags(flags);
        }
    }
}
