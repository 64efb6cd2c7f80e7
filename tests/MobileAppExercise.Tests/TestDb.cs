using System.IO;
using MobileAppExercise;

namespace MobileAppExercise.Tests
{
    /// <summary>
    /// A fresh copy of the database that App copies out on first start, as the app ships it.
    /// </summary>
    static class TestDb
    {
        public static string Copy()
        {
            var path = Path.Combine(Path.GetTempPath(), "manchego-" + Path.GetRandomFileName() + ".db3");
            using (var resource = typeof(ItemsRepository).Assembly.GetManifestResourceStream("MobileAppExercise.manchego.db3"))
            using (var file = File.Create(path))
            {
                resource.CopyTo(file);
            }
            return path;
        }
    }
}
