using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// PrtFlag "Y" (printed) as the printed icon; no icon otherwise.
    /// </summary>
    public class PrtFlagToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(string))
            {
                // A Label in the FontAwesomeSolid font shows the print glyph.
                return value as string == "Y" ? "\uf02f" : "";
            }
            return value as string == "Y" ? ImageSource.FromFile("printer_icon.png") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
