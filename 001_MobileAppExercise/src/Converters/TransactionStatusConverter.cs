using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// A transaction's PrtFlag as its status text: "Y" (printed) is complete, anything else incomplete.
    /// </summary>
    public class TransactionStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == "Y" ? "Complete" : "Incomplete";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
