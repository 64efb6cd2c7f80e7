/*
 * Declares the platform services the shared code calls, including the running app version string.
 */
namespace MobileAppExercise.Services
{
    public interface INativePages
    {
        void StartAc();
        void EndAc();
        void AllowLandscape();
        void LockLandscape();
        void LockPortrait();
        string GetCurrentAndroidVersion();

    }
}
