/*
 * Formats a bound byte count as a size string for display, delegating the formatting to
 * FilesDirectoryHelper.GetSizeString.
 */
using EvreRix.Helpers.FileSystem;
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreRix.Helpers.View
{
    public class LongSizeToSizeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "0 B";

            try
            {
                // Only a boxed long is formatted; an int or any other value, and any formatting
                // error, leave the "0 B" default.
                if (value is long)
                {
                    result = FilesDirectoryHelper.GetSizeString((long)value);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "0 B";
        }
    }
}
