/*
 * Shows a non-zero integer quantity as culture-formatted text and leaves zero blank; conversion
 * runs one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// A quantity as text, blank when it is zero.
    /// </summary>
    public class QtyDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-int values, such as a double or null, also come out blank.
            return value is int qty && qty != 0 ? qty.ToString(culture) : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
