/*
 * Android file service registered for DependencyService; CreateFile writes bytes to a full file
 * path, creating the file's folder first.
 */
using System.IO;
using MobileAppExercise.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(AccessFileService_Android))]
namespace MobileAppExercise.Droid
{
    public class AccessFileService_Android : IAccessFileService
    {
        public void CreateFile(string FileName, byte[] bytes)
        {
            // CreateDirectory does nothing when the folder already exists, and WriteAllBytes
            // replaces any existing file at that path.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllBytes(FileName, bytes);
        }

        /// <summary>Creates the folder and the QUAVITEC/logs folder the log files go in.</summary>
        public void CreateSDDir(string FileName)
        {
            Directory.CreateDirectory(Path.Combine(FileName, "QUAVITEC", "logs"));
        }
    }
}
