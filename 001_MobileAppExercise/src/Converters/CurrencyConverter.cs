using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// Shows an amount as dollars ("$1,234.50") and reads typed text, with or without the sign, back as a double (0 when it is not a number).
    /// </summary>
    public class CurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double amount)
            {
                return amount.ToString("C2", CultureInfo.GetCultureInfo("en-US"));
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double amount;
            if (double.TryParse(value as string, NumberStyles.Currency, CultureInfo.GetCultureInfo("en-US"), out amount))
            {
                return amount;
            }
            return 0.0;
        }
    }
}
