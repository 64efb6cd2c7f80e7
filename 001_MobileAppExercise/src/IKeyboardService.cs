/*
 * Platform keyboard tracker with one method, StartTracking. Its KeyboardHeightChanged event passes
 * a KeyboardInfo holding visibility and height.
 */
using System;

namespace MobileAppExercise
{
    public interface IKeyboardService
    {
        event EventHandler<KeyboardInfo> KeyboardHeightChanged;

        void StartTracking();
    }
}

namespace MobileAppExercise
{
    public class KeyboardInfo : EventArgs
    {
        public bool IsVisible { get; set; }
        public double KeyboardHeight { get; set; }
    }
}
