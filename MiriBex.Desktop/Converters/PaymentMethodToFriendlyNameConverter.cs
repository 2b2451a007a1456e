/*
 * Shows a PaymentMethod as a readable label. The static Friendly method holds the mapping, so
 * non-binding code can reuse the same text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MiriBex.Domain.Entities;

namespace MiriBex.Desktop.Converters;

public class PaymentMethodToFriendlyNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or non-PaymentMethod value becomes an empty string instead of throwing.
        return value is PaymentMethod m ? Friendly(m) : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();

    /// <summary>
    /// A value outside the named cases falls back to ToString, so (PaymentMethod)42 shows as "42".
    /// </summary>
    public static string Friendly(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => "Cash",
        PaymentMethod.BankTransfer => "Bank Transfer",
        PaymentMethod.Card => "Card",
        PaymentMethod.Upi => "UPI",
        PaymentMethod.Cheque => "Cheque",
        PaymentMethod.Other => "Other",
        _ => method.ToString()
    };
}
