namespace MiriBex.Application.Licensing;

/// <summary>
/// Validates the structural shape of a license key: the product prefix, four
/// groups of four Crockford-base32 characters, and a trailing checksum character.
/// </summary>
public static class LicenseKeyFormatValidator
{
    // Crockford base32 alphabet: no I, L, O, U (visually ambiguous).
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
    private const string Prefix = "IXDEVIK-";
    private const int GroupCount = 4;
    private const int GroupLength = 4;

    public static LicenseValidationResult Validate(string? licenseKey)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            return LicenseValidationResult.Invalid("Please enter a license key.", "EMPTY_KEY");
        }

        var normalised = licenseKey.Trim().ToUpperInvariant();

        if (!normalised.StartsWith(Prefix, StringComparison.Ordinal))
        {
            return LicenseValidationResult.Invalid("This license is not valid for Ixdevik.", "WRONG_PRODUCT_PREFIX");
        }

        var groups = normalised[Prefix.Length..].Split('-');
        if (groups.Length != GroupCount || groups.Any(g => g.Length != GroupLength))
        {
            return LicenseValidationResult.Invalid("The license key format is invalid.", "BAD_SHAPE");
        }

        var payload = string.Concat(groups);
        if (payload.Any(c => Alphabet.IndexOf(c) < 0))
        {
            return LicenseValidationResult.Invalid("The license key format is invalid.", "BAD_CHARACTERS");
        }

        // The trailing 16th character acts as a typo-detection checksum.
        var body = payload[..^1];
        var checksum = payload[^1];
        if (ComputeChecksumChar(body) != checksum)
        {
            return LicenseValidationResult.Invalid("The license key format is invalid.", "BAD_CHECKSUM");
        }

        return LicenseValidationResult.Valid();
    }

    /// <summary>Formats an internal 15-character payload as an IXDEVIK-XXXX-XXXX-XXXX-XXXX key with a computed checksum character.</summary>
    internal static string BuildKey(string fifteenSignificantChars)
    {
        if (fifteenSignificantChars.Length != 15)
        {
            throw new ArgumentException($"Expected {15} characters.", nameof(fifteenSignificantChars));
        }

        var payload = fifteenSignificantChars + ComputeChecksumChar(fifteenSignificantChars);
        var sb = new System.Text.StringBuilder(Prefix);
        for (var i = 0; i < GroupCount; i++)
        {
            if (i > 0) sb.Append('-');
            sb.Append(payload, i * GroupLength, GroupLength);
        }
        return sb.ToString();
    }

    private static char ComputeChecksumChar(string payload)
    {
        var sum = 0;
        for (var i = 0; i < payload.Length; i++)
        {
            sum += Alphabet.IndexOf(payload[i]) * (i + 1);
        }
        return Alphabet[sum % Alphabet.Length];
    }
}
