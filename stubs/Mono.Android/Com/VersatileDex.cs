// Stand-in for the separate DEX app (package com.vms.android.VersatileDEX), which is not part of
// this code: installed on the device, it takes the ACTION_SEND route intents the head sends and
// appends each route text (EXTRA_TEXT) to <LocalApplicationData>/storage/dex/route.txt.
using System.IO;
using Android.Content;

namespace Com.Vms.Android.VersatileDex
{
    public static class DexApp
    {
        public const string Package = "com.vms.android.VersatileDEX";

        public static string RouteFile =>
            Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "dex", "route.txt");

        public static void Install() => Context.InstallPackage(Package, Receive);

        static void Receive(Intent intent)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RouteFile));
            File.AppendAllText(RouteFile, intent.GetStringExtra(Intent.ExtraText));
        }
    }
}
