using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// Locked 1 as the lock icon; no icon otherwise.
    /// </summary>
    public class LockedToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(string))
            {
                // A Label in the FontAwesomeSolid font shows the lock glyph.
                return value is int isLocked && isLocked == 1 ? "\uf023" : "";
            }
            return value is int locked && locked == 1 ? ImageSource.FromFile("lock_icon.png") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
