/*
 * Converts a picked flag string to a bool for a boolean control, and back again.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    // PickFlag "Y" (picked) gives true.
    public class PickFlagConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == "Y";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but true, null included, is written back as "N".
            return value is bool b && b ? "Y" : "N";
        }
    }
}
