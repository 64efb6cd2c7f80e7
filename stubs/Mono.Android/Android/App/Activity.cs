// Stand-in for Android.App.Activity (Mono.Android): one screen of the app; on a device it is a
// Context, so it is what the head passes to Popup.Init and Forms.Init.
using Android.Content;

namespace Android.App
{
    public class Activity : Context
    {
    }
}
