// Stand-in for Android.Content.Intent, IntentFilter, BroadcastReceiver and the flags the head
// uses (Mono.Android).
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>An explicit intent for the activity class.</summary>
        public Intent(Context packageContext, Type type)
        {
            // The packageContext argument is ignored here; on Android it supplies the package of
            // the explicit component.
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        public string Package { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The activity class of an explicit intent.</summary>
        public Type ComponentType { get; }

        public Intent SetType(string type)
        {
            // Data is kept here, whereas Android's setType clears any data set before, so new
            // Intent(action, uri).SetType(...) keeps its Uri only in this stub.
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) =>
            extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;

        public string GetStringExtra(string name) =>
            extras.TryGetValue(name, out var value) ? value as string : null;

        public bool HasExtra(string name) => extras.ContainsKey(name);

        public override string ToString() =>
            "Intent { act=" + Action + (Type != null ? " typ=" + Type : "") + (Package != null ? " pkg=" + Package : "") +
            (ComponentType != null ? " cmp=" + ComponentType.FullName : "") + " }";
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public void AddAction(string action) => actions.Add(action);

        public bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        NoHistory = 0x40000000,
        GrantReadUriPermission = 0x00000001
    }

    [Flags]
    public enum ReceiverFlags
    {
        Exported = 2,
        NotExported = 4
    }
}
