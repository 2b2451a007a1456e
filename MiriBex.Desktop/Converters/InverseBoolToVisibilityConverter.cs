/*
 * Hides the element when the bound value is true and shows it otherwise, the reverse of
 * BoolToVisibilityConverter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MiriBex.Desktop.Converters;

public class InverseBoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Collapsed maps back to true; Visible and Hidden both give false.
        return value is Visibility v && v == Visibility.Collapsed;
    }
}
