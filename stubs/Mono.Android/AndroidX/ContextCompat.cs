// Stand-in for AndroidX.Core.Content.ContextCompat (Xamarin.AndroidX.Core): on this device every
// permission the app asks for is granted.
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}
