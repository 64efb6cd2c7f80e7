/*
 * Colours a line by its integer line type: 1 shows red, anything else green.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    // SlsLin.LineType: 0 sale (green), 1 return (red).
    public class TextToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or non-int value also falls to green, so only an explicit 1 shows red.
            return value is int lineType && lineType == 1 ? Color.Red : Color.Green;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
