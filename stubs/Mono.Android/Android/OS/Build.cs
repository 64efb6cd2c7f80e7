// Stand-in for Android.OS.Build and Android.OS.Environment (Mono.Android): the device runs
// Android 13 (API 33); its external storage is the device storage folder <LocalApplicationData>/storage.
using System.IO;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

            public static string Release => "13";
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "storage");
                // Creates the folder on every read, while Android's getter only returns the path.
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
    }
}
