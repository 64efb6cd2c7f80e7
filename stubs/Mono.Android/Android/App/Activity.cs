// Stand-in for Android.App.Activity (Mono.Android): one screen of the app; on a device it is a
// Context, so it is what the head passes to Popup.Init and Forms.Init. Context.StartActivity takes
// a new activity through OnCreate, OnStart and OnResume; Finish takes it through OnPause, OnStop
// and OnDestroy. Permissions are answered granted.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        /// <summary>The activity shown last and not finished, as the device host sees it.</summary>
        public static Activity Current { get; private set; }

        public Intent Intent { get; set; }

        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public Window Window { get; } = new Window();

        public bool IsFinishing { get; private set; }

        internal void Launch(Intent intent)
        {
            Intent = intent;
            OnCreate(null);
            OnStart();
            OnResume();
        }

        /// <summary>Sends the activity to the background and back, as switching apps does.</summary>
        public void Pause() => OnPause();

        public void Resume() => OnResume();

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            OnPause();
            OnStop();
            OnDestroy();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Current = this;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
            Current = this;
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
            if (Current == this)
                Current = null;
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            for (var i = 0; i < results.Length; i++)
                results[i] = Permission.Granted;
            OnRequestPermissionsResult(requestCode, permissions, results);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }

    /// <summary>The application's context, as Application.Context gives it.</summary>
    public class Application : Context
    {
        /// <summary>The package name of the app (AndroidManifest.xml).</summary>
        public static string Package { get; set; } = "com.quavitec.mobile";

        public static Context Context { get; } = new Application();
    }
}
