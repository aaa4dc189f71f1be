/*
 * One-way binding converter that shows an element only when the bound value is a non-empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TaskReport
{
    /// <summary>
    /// Converts a string to a Visibility.
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, non-string values and "" all give Collapsed, while a whitespace-only string
            // such as " " gives Visible.
            return (value is string str && !string.IsNullOrEmpty(str))
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws on reverse conversion, so the converter only supports bindings that never
            // write back.
            throw new NotSupportedException();
        }
    }
}
