using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileAppExercise
{
    public static class Backup
    {
        /// <summary>
        /// The device's external storage folder ("storage" in the app data folder), where the
        /// printer files, logs and backups are kept.
        /// </summary>
        public static string GetExternalSdCardPathEx()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "storage");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// QUAVITEC/backups on the external storage; each backup is manchego_yyyyMMdd_HHmmss.db3.
        /// </summary>
        public static string GetBackupFolder()
        {
            return Path.Combine(GetExternalSdCardPathEx(), "QUAVITEC", "backups");
        }

        /// <summary>
        /// Copies manchego.db3 into the backup folder with SQLite's online backup.
        /// </summary>
        public static async Task<bool> DoBackup()
        {
            try
            {
                string folder = GetBackupFolder();
                Directory.CreateDirectory(folder);
                string dest = Path.Combine(folder, "manchego_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".db3");

                using (SQLiteConnection database = new SQLiteConnection(FileAccessHelper.GetLocalFilePath("manchego.db3")))
                {
                    database.Backup(dest, "main");
                }
                return true;
            }
            catch (Exception ex)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Backup failed.\r\n\r\n" + ex.Message, ErrorOptions.TEXT);
                return false;
            }
        }

        /// <summary>
        /// The backup file names, newest first.
        /// </summary>
        public static List<string> GetBackups()
        {
            string folder = GetBackupFolder();
            if (!Directory.Exists(folder))
            {
                return new List<string>();
            }
            return Directory.GetFiles(folder, "manchego_*.db3").Select(Path.GetFileName).OrderByDescending(name => name).ToList();
        }

        /// <summary>
        /// Copies the chosen backup over manchego.db3 with SQLite's online backup, so the app's
        /// open connections see the restored data.
        /// </summary>
        public static async Task<bool> RestoreBackup(string name)
        {
            try
            {
                using (SQLiteConnection backup = new SQLiteConnection(Path.Combine(GetBackupFolder(), name)))
                {
                    backup.Backup(FileAccessHelper.GetLocalFilePath("manchego.db3"), "main");
                }
                return true;
            }
            catch (Exception ex)
            {
                await DependencyService.Get<IDisplayAlert>().DisplayErrorPlayAudioFile("GaltaroError.wav", "Error", "Restore failed.\r\n\r\n" + ex.Message, ErrorOptions.TEXT);
                return false;
            }
        }
    }
}
