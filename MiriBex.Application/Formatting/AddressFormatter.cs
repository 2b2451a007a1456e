namespace MiriBex.Application.Formatting;

/// <summary>
/// Composes a multi-line address string from the discrete address fields,
/// skipping blank parts.
/// </summary>
public static class AddressFormatter
{
    public static string Compose(
        string? line1,
        string? line2,
        string? city,
        string? state,
        string? postalCode,
        string? country)
    {
        var cityStateLine = string.Join(", ",
            new[] { city, state, postalCode }.Where(s => !string.IsNullOrWhiteSpace(s)));

        var lines = new[] { line1, line2, cityStateLine, country }
            .Where(s => !string.IsNullOrWhiteSpace(s));

        return string.Join(Environment.NewLine, lines);
    }
}
