namespace MobileAppExercise
{
    /// <summary>
    /// Values for the iType parameter of IDisplayAlert.DisplayErrorPlayAudioFile.
    /// </summary>
    public static class ErrorOptions
    {
        /// <summary>
        /// A message with an OK button (iType 1; 2 asks yes/no).
        /// </summary>
        public const int TEXT = 1;
    }
}
