using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    // A line that came from an order carries a PickFlag ("N" or "Y"): its ordered quantities are shown.
    public class OrderQtysVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
