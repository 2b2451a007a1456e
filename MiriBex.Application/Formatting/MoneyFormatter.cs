using System.Globalization;

namespace MiriBex.Application.Formatting;

/// <summary>
/// Formats an amount with two decimals and an optional leading currency symbol.
/// </summary>
public static class MoneyFormatter
{
    public static string Format(decimal amount, string? currencySymbol)
    {
        var formatted = amount.ToString("N2", CultureInfo.InvariantCulture);
        return string.IsNullOrWhiteSpace(currencySymbol) ? formatted : $"{currencySymbol}{formatted}";
    }
}
