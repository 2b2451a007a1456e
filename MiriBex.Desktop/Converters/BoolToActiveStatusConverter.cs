/*
 * Turns a bound value into the text "Active" only when it is a boxed true. False, null or any
 * other value shows "Inactive".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MiriBex.Desktop.Converters;

public class BoolToActiveStatusConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is true ? "Active" : "Inactive";
    }

    /// <summary>
    /// Conversion is one-way, so a two-way binding throws here.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
