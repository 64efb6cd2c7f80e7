namespace MobileAppExercise.Services
{
    /// <summary>
    /// Orientation lock calls, plus a query that returns the Android version as text.
    /// </summary>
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
