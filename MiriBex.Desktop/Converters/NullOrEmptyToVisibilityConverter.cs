/*
 * Shows an element only when the bound value is a string with non-whitespace text. Null,
 * non-string values, and empty or whitespace-only strings collapse it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MiriBex.Desktop.Converters;

public class NullOrEmptyToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
