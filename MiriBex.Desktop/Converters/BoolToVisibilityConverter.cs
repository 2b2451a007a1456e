/*
 * Maps a boxed true to Visible, and anything else, including null, to Collapsed, so a hidden
 * element takes up no layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MiriBex.Desktop.Converters;

public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only Visible maps back to true; Hidden and Collapsed both give false.
        return value is Visibility v && v == Visibility.Visible;
    }
}
