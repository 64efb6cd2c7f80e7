using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// A transaction's PrtFlag as its status colour: green when printed, orange otherwise.
    /// </summary>
    public class TransactionStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == "Y" ? Color.Green : Color.Orange;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
