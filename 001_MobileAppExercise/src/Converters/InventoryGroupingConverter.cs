/*
 * Turns the one-letter inventory transaction type used as a group key into a readable header name;
 * conversion runs one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// InvTrx.Type code (the group key of the inventory review list) as its name.
    /// </summary>
    public class InventoryGroupingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value as string gives null for non-string keys, which matches no case.
            switch (value as string)
            {
                case "R":
                    return "Receive";
                case "A":
                    return "Adjustment";
                case "P":
                    return "Physical Count";
                case "I":
                    return "Transfer In";
                case "O":
                    return "Transfer Out";
            }
            // Unknown codes pass through unchanged, so a new type shows as its raw letter rather
            // than disappearing.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
