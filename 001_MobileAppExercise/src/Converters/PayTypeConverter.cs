/*
 * Maps payment type codes to display names and back, so a two-way binding can show the name while
 * storing the code.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// SlsPay.PayType code as the payment type's name: C is CASH, K is CHECK.
    /// </summary>
    public class PayTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "C":
                    return "CASH";
                case "K":
                    return "CHECK";
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "CASH":
                    return "C";
                case "CHECK":
                    return "K";
            }
            // Any other value is returned as is in both directions, so codes and names other than
            // C and K round-trip unchanged.
            return value;
        }
    }
}
