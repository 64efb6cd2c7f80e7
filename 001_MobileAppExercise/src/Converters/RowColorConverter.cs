using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    // Order lines not picked yet ("N") are tinted; picked and plain lines stay white.
    public class RowColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == "N" ? Color.FromHex("#FFF3CD") : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
