// Stand-in for Android.Content.Context (Mono.Android): the base of every activity and of the
// application. It starts activities (the activity named by the intent is created and taken through
// its life cycle; an intent whose package names an app installed here (InstallPackage) is handed
// to that app; any other intent throws ActivityNotFoundException, as on a device without that
// app), and it keeps the broadcast receivers registered in this process and
// delivers SendBroadcast to those whose filter matches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public virtual string PackageName => Android.App.Application.Package;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        static readonly Dictionary<string, Action<Intent>> installedPackages = new Dictionary<string, Action<Intent>>();

        /// <summary>Installs another app on this device: intents aimed at its package go to the handler.</summary>
        public static void InstallPackage(string packageName, Action<Intent> handler)
        {
            lock (installedPackages)
                installedPackages[packageName] = handler;
        }

        public virtual void StartActivity(Intent intent)
        {
            Action<Intent> app = null;
            lock (installedPackages)
                if (intent.Package != null)
                    installedPackages.TryGetValue(intent.Package, out app);
            if (app != null)
            {
                app(intent);
                return;
            }
            if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Launch(intent);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add((receiver, filter));
            return null;
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ActivityFlags flags) =>
            RegisterReceiver(receiver, filter);

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>Delivers the intent to every registered receiver whose filter has its action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            (BroadcastReceiver receiver, IntentFilter filter)[] targets;
            lock (receivers)
                targets = receivers.Where(r => r.filter.HasAction(intent.Action)).ToArray();
            foreach (var target in targets)
                target.receiver.OnReceive(this, intent);
        }

        /// <summary>The app's folders on external storage (the device's storage folder).</summary>
        public Java.IO.File[] GetExternalFilesDirs(string type) => new[] { GetExternalFilesDir(type) };

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android", "data", PackageName, "files");
            if (type != null)
                path = Path.Combine(path, type.TrimStart('/'));
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}
