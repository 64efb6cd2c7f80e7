using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// Shows a double as "0.00" text and reads the typed text back as a double (0 when it is not
    /// a number).
    /// </summary>
    public class DecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double number)
            {
                return number.ToString("0.00", culture);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double number;
            if (double.TryParse(value as string, NumberStyles.Number, culture, out number))
            {
                return number;
            }
            return 0.0;
        }
    }
}
