using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    // The weight shows on lines that did not come from an order (no PickFlag); order lines show their ordered quantities there instead.
    public class WeightVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
