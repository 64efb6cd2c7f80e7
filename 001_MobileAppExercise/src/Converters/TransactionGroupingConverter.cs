/*
 * Turns the one-letter sales transaction type used as a group key into its header name; conversion
 * runs one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// SlsHdr.Type code (the group key of the transaction list) as its name.
    /// </summary>
    public class TransactionGroupingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same letters mean different types in the inventory grouping converter, so the
            // two converters are not interchangeable.
            switch (value as string)
            {
                case "I":
                    return "Invoice";
                case "O":
                    return "Order";
                case "R":
                    return "Return";
                case "P":
                    return "Payment";
            }
            // Unknown codes pass through as their raw letter, and null stays null.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
