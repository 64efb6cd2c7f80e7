using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// TrxBalance and Type as the signed amount shown in the list: returns and payments take money off
    /// the customer's balance, so they show as negative.
    /// </summary>
    public class SignConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || values[0] == null)
            {
                return "";
            }

            var usCulture = CultureInfo.GetCultureInfo("en-US");
            if (!double.TryParse(values[0].ToString(), NumberStyles.Currency, usCulture, out double amount))
            {
                return values[0].ToString();
            }

            var type = values[1] as string;
            if (type == "R" || type == "P")
            {
                amount = -Math.Abs(amount);
            }

            return amount.ToString("C2", usCulture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
