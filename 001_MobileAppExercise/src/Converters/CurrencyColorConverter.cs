/*
 * Colours an amount red when it parses as negative under US currency rules, and black otherwise,
 * including for null or non-numeric text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// An amount (number or text) in red when it is negative, otherwise black.
    /// </summary>
    public class CurrencyColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double amount;
            // The currency style accepts forms such as "-$12.50" and "($12.50)"; both parse as
            // negative.
            if (value != null && double.TryParse(value.ToString(), NumberStyles.Currency, CultureInfo.GetCultureInfo("en-US"), out amount) && amount < 0)
            {
                return Color.Red;
            }
            return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
