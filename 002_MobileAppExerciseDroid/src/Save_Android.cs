using System.IO;
using System.Threading.Tasks;
using MobileAppExercise.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(Save_Android))]
namespace MobileAppExercise.Droid
{
    /// <summary>
    /// Writes the file to the device's Download folder. Characters a file name cannot hold (the
    /// date's '/' and ':') become '-', and a PDF gets the .pdf extension.
    /// </summary>
    public class Save_Android : ISave
    {
        public Task SaveAndView(string filename, string contentType, MemoryStream stream)
        {
            string folder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
            Directory.CreateDirectory(folder);

            foreach (char c in Path.GetInvalidFileNameChars())
            {
                filename = filename.Replace(c, '-');
            }
            filename = filename.Replace(':', '-');
            if (contentType == "application/pdf" && !filename.EndsWith(".pdf"))
            {
                filename += ".pdf";
            }

            File.WriteAllBytes(Path.Combine(folder, filename), stream.ToArray());
            return Task.CompletedTask;
        }
    }
}
