/*
 * Returns true only when exactly two values are bound, both are NavItem, and their Key values are
 * equal. A missing or unset binding value yields false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MiriBex.Desktop.ViewModels;

namespace MiriBex.Desktop.Converters;

public class NavItemEqualsConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // The two items are matched on their Key values with ==, not on the NavItem references
        // themselves.
        return values.Length == 2
            && values[0] is NavItem navItem
            && values[1] is NavItem current
            && navItem.Key == current.Key;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
