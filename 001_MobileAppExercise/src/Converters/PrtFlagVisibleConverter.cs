using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// PrtFlag "Y" (printed) as visible.
    /// </summary>
    public class PrtFlagVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int locked)
            {
                // Bound to Locked: the print flag shows only while the lock icon does not.
                return locked != 1;
            }
            return value as string == "Y";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
