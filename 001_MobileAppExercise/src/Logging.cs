/*
 * Backs up a SQLite log database from the app's external files folder into a logs folder on
 * external storage, and empties that folder. GetExternalSdCardPathEx picks the storage root that
 * both DoLogging and DeleteLog build their paths on. DoLogging returns true on success; on any
 * exception it shows an error alert and returns false.
 */
using Java.IO;
using MobileAppExercise;
using SQLite;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileAppExercise
{
    public static class Logging
    {
        public static string GetExternalSdCardPathEx()
        {
            Java.IO.File[] stSDCardPathEx =
            Android.App.Application.Context.GetExternalFilesDirs(null);
            // An empty array gives an empty string, so callers then combine the relative log paths
            // with no root.
            if (stSDCardPathEx.Any()) //Android 4.x or later
            {
                if (stSDCardPathEx.Length > 1) //External SD Card exist
                {
                    //typically,mounted SdCard is in gz variation, then return external SD Card instead.
                    return stSDCardPathEx[1].AbsolutePath;
                }
                else
                {
                    return stSDCardPathEx[0].AbsolutePath;
                }
            }
            else //Android less than 4.x
            {
                return string.Empty;
            }
        }

        public static async Task<bool> DoLogging()
        {
            try
            {
                string sourcePath = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath).AbsolutePath;
                sourcePath = System.IO.Path.Combine(sourcePath, "QUAVITEC/logs/log.txt");
                string backupPath = GetExternalSdCardPathEx();
                DependencyService.Get<MobileAppExercise.IAccessFileService>().CreateSDDir(backupPath);
                backupPath = System.IO.Path.Combine(backupPath, "QUAVITEC/logs/logTest.txt");

                using (SQLiteConnection database = new SQLiteConnection(sourcePath, true))
                {
                    // Copies the connection's main schema into the file at backupPath.
                    database.Backup(backupPath, "main");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures in path lookup, directory creation or backup all land here, and the
                // exception message is appended to the alert text.
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Backup failed.\r\n\r\n" + ex.Message, ErrorOptions.TEXT);
                return false;
            }
        }

        public static void DeleteLog()
        {
            DirectoryInfo di = new DirectoryInfo(System.IO.Path.Combine(GetExternalSdCardPathEx(), "QUAVITEC/logs/"));

            if (di.Exists)
            {
                // Only files directly in the folder are deleted; subfolders and the folder itself
                // remain.
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
            }
        }
    }
}
