// Stand-in for Rg.Plugins.Popup.Popup (Android): Init, which the head calls in OnCreate before
// any popup is shown.
using Android.Content;
using Android.OS;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        internal static bool IsInitialized { get; private set; }

        public static void Init(Context context, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}
