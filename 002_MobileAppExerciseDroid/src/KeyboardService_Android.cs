using System;
using MobileAppExercise.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(KeyboardService_Android))]
namespace MobileAppExercise.Droid
{
    /// <summary>
    /// Reports the soft keyboard's height while tracking. This device types through the host, so
    /// the soft keyboard never opens and the height stays 0.
    /// </summary>
    public class KeyboardService_Android : IKeyboardService
    {
        bool tracking;

        public event EventHandler<KeyboardInfo> KeyboardHeightChanged;

        public void StartTracking()
        {
            tracking = true;
        }

        protected void OnKeyboardHeightChanged(bool isVisible, double height)
        {
            if (tracking)
            {
                KeyboardHeightChanged?.Invoke(this, new KeyboardInfo { IsVisible = isVisible, KeyboardHeight = height });
            }
        }
    }
}
