using System;
using System.IO;

namespace MobileAppExercise
{
    /// <summary>
    /// Paths of the files the app keeps in its own data folder, such as the local database.
    /// </summary>
    public static class FileAccessHelper
    {
        public static string GetLocalFilePath(string filename)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return Path.Combine(path, filename);
        }
    }
}
