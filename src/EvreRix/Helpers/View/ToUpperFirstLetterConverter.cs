/*
 * Capitalizes the first character of a bound string using the current culture, so "kernel" shows
 * as "Kernel"; null, empty or non-string values pass through unchanged, as does conversion back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreRix.Helpers.View
{
    public class ToUpperFirstLetterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;

            if (!string.IsNullOrEmpty(str))
            {
                return char.ToUpper(str[0]) + str.Substring(1);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
