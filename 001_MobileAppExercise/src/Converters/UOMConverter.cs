using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// Items.Catch code as its unit of measure: "E" each, "C" catch weight, "S" standard weight.
    /// </summary>
    public class UOMConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "E":
                    return "Each";
                case "C":
                    return "Catch Weight";
                case "S":
                    return "Standard Weight";
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
