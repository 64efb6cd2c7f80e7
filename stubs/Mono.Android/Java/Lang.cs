// Stand-in for Java.Lang.Object and Java.IO.File (Mono.Android): the base of the bound Android
// objects, and a file path as the Android API hands it out.
namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
