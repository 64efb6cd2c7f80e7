/*
 * Platform hook that writes bytes to a named file and creates a directory.
 */
namespace MobileAppExercise
{
    public interface IAccessFileService
    {
        void CreateFile(string FileName, byte[] bytes);

        void CreateSDDir(string FileName);
    }
}
