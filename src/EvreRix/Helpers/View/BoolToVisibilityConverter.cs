/*
 * Converts a bound boolean to a Visibility for WPF bindings: true shows the element, while false,
 * null or any non-boolean value collapses it. Conversion back is not supported and always reports
 * Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvreRix.Helpers.View
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            try
            {
                if (value is bool)
                {
                    result = (bool)value;
                }
                else if (value is bool?)
                {
                    result = (bool?)value == true;
                }
            }
            catch (Exception)
            {
            }

            // Collapsed rather than Hidden, so a false value also frees the element's layout
            // space.
            return (result ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Visibility.Visible;
        }
    }
}
