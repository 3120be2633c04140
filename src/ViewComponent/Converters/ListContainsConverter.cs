/*
 * Reports whether a bound list of strings holds the string passed as the converter parameter,
 * using the list's own Contains.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace CydaRel.Tracker.Windows.ViewComponent.Converters
{
    public class ListContainsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IList<string> list && parameter is string itemName)
            {
                return list.Contains(itemName);
            }
            // Other value or parameter types, including null, give false.
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isChecked = (bool)value;
            // Binding.DoNothing leaves the source list untouched.
            return Binding.DoNothing;
        }
    }
}
