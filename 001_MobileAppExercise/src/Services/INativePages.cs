namespace MobileAppExercise.Services
{
    public interface INativePages
    {
        /// <summary>
        /// App compares this value with the stored currentAppVersion, and any change replaces the
        /// local database.
        /// </summary>
        string GetCurrentAndroidVersion();
    }
}
