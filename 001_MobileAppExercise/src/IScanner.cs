using System;
namespace MobileAppExercise
{
    /// <summary>
    /// Results come only through events, because Read itself returns nothing.
    /// </summary>
    public interface IScanner
    {
        event EventHandler<StatusEventArgs> OnScanDataCollected;
        event EventHandler<string> OnStatusChanged;

        void Read();

        void Enable();

        void Disable();

        void SetConfig(IScannerConfig a_config);
    }
}
