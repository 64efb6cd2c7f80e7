using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// A list group's Level as its header colour or, for a Thickness, its indent.
    /// </summary>
    public class GroupHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int level = value is int l ? l : 1;
            if (targetType == typeof(Color))
            {
                return level == 1 ? Color.FromHex("#623E98") : Color.FromHex("#8E6CC0");
            }
            return new Thickness(level * 15, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
