/*
 * Counts a group's items by enumerating them, giving the number shown in a group header.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileAppExercise
{
    /// <summary>
    /// A list group's items as the count shown in its header.
    /// </summary>
    public class Summary : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Collections.IEnumerable items)
            {
                int count = 0;
                // Counting by enumeration works on any IEnumerable, not just collections with a
                // Count; a string would count its characters.
                foreach (var item in items)
                    count++;
                return count.ToString(culture);
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
