/*
 * Turns a submitted key into an activated license without contacting a server, choosing a path by
 * trimmed length. Keys of up to ShortKeyLength characters are only format-checked and become a
 * lifetime license with no expiry. Longer input is decoded as a base64 JSON envelope holding
 * payload text and a signature, then checked for product code, signature and expiry, in that
 * order. Every outcome is returned as a LicenseActivationResult, with failure codes such as
 * EMPTY_KEY, MALFORMED_PAYLOAD, WRONG_PRODUCT, BAD_SIGNATURE or EXPIRED, and nothing is persisted
 * here.
 */
using System.Text;
using System.Text.Json;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Offline/local activation provider.
/// Two paths:
/// - Short input key: quick local format check via <see cref="LicenseKeyFormatValidator"/>,
///   printed/emailed key semantics (no cryptographic verification).
/// - Long base64 blob carrying a signed payload: signature verify via
///   <see cref="ILicenseSignatureVerifier"/>, then check product code and expiry.
/// </summary>
public class LocalLicenseActivationProvider : ILicenseActivationProvider
{
    private readonly ILicenseSignatureVerifier _signatureVerifier;

    /// <summary>
    /// Length boundary between the two paths, compared against the trimmed input: a 27-character
    /// key takes the short path, while a 28-character one is parsed as a signed payload.
    /// </summary>
    private const int ShortKeyLength = 27;

    public LocalLicenseActivationProvider(ILicenseSignatureVerifier signatureVerifier)
    {
        _signatureVerifier = signatureVerifier;
    }

    public Task<LicenseActivationResult> ActivateAsync(string licenseKey, string? customerName, string? customerEmail, CancellationToken cancellationToken = default)
    {
        // Null, empty or whitespace-only input fails fast with EMPTY_KEY, so the Trim below never
        // sees null.
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            return Task.FromResult(LicenseActivationResult.Fail("Please enter a license key.", "EMPTY_KEY"));
        }

        var trimmed = licenseKey.Trim();

        try
        {
            // Any exception escaping either path, for example one thrown by the signature
            // verifier, becomes an UNEXPECTED failure instead of propagating. The returned task is
            // always already completed.
            return Task.FromResult(trimmed.Length <= ShortKeyLength
                ? ActivateShortKey(trimmed, customerName, customerEmail)
                : ActivateSignedPayload(trimmed, customerName, customerEmail));
        }
        catch
        {
            return Task.FromResult(LicenseActivationResult.Fail("License activation could not be completed. Please try again.", "UNEXPECTED"));
        }
    }

    private static LicenseActivationResult ActivateShortKey(string key, string? customerName, string? customerEmail)
    {
        var formatResult = LicenseKeyFormatValidator.Validate(key);
        if (!formatResult.IsValid)
        {
            return LicenseActivationResult.Fail(formatResult.ErrorMessage, formatResult.ErrorCode);
        }

        var now = DateTime.UtcNow;
        // The key is stored upper-cased, and the null ExpiryDateUtc means this license has no date
        // after which it lapses.
        var activated = new LicenseInfo
        {
            LicenseKey = key.ToUpperInvariant(),
            Status = LicenseStatus.Licensed,
            Type = LicenseType.Lifetime,
            CustomerName = customerName,
            CustomerEmail = customerEmail,
            ProductCode = "IXDEVIK-DESKTOP",
            ActivatedOnUtc = now,
            ExpiryDateUtc = null,
            LastValidatedOnUtc = now
        };

        return LicenseActivationResult.Ok(activated, "License activated successfully. Thank you for purchasing Ixdevik.");
    }

    private LicenseActivationResult ActivateSignedPayload(string blob, string? customerName, string? customerEmail)
    {
        SignedEnvelope? envelope;
        try
        {
            // Base64 errors, JSON errors and a null result all collapse into the same
            // MALFORMED_PAYLOAD code. Default serializer options are used, so the envelope's
            // property names must match PayloadJson and SignatureBase64 exactly, including case. A
            // missing property keeps its empty default and is rejected by the check just below.
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(blob));
            envelope = JsonSerializer.Deserialize<SignedEnvelope>(decoded);
        }
        catch
        {
            return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
        }

        if (envelope is null || string.IsNullOrWhiteSpace(envelope.PayloadJson) || string.IsNullOrWhiteSpace(envelope.SignatureBase64))
        {
            return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
        }

        SignedLicensePayload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<SignedLicensePayload>(envelope.PayloadJson);
        }
        catch
        {
            return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
        }

        if (payload is null)
        {
            return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
        }

        // Product scoping: wrong product must not unlock this app.
        if (!string.Equals(payload.ProductCode, "IXDEVIK-DESKTOP", StringComparison.Ordinal))
        {
            return LicenseActivationResult.Fail("This license is not valid for Ixdevik.", "WRONG_PRODUCT");
        }

        // The product code is tested before the signature, so a payload naming another product
        // reports WRONG_PRODUCT even when its signature would not verify.
        byte[] signature;
        try
        {
            signature = Convert.FromBase64String(envelope.SignatureBase64);
        }
        catch
        {
            return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
        }

        // The verifier receives the raw PayloadJson text exactly as it arrived in the envelope,
        // the same text that was deserialized into payload, not a re-serialized copy.
        if (!_signatureVerifier.Verify(envelope.PayloadJson, signature))
        {
            return LicenseActivationResult.Fail("The license key format is invalid.", "BAD_SIGNATURE");
        }

        var now = DateTime.UtcNow;
        // Only the UTC calendar dates are compared, so a payload whose expiry falls earlier on the
        // current UTC day still activates. A null expiry skips the check entirely.
        if (payload.ExpiryDateUtc is DateTime expiry && expiry.Date < now.Date)
        {
            return LicenseActivationResult.Fail("This license has expired.", "EXPIRED");
        }

        // Name and email from the signed payload take precedence, and the values typed by the user
        // fill in only where the payload has none. LicenseKey takes the payload's LicenseId, not
        // the submitted blob.
        var activated = new LicenseInfo
        {
            LicenseKey = payload.LicenseId,
            Status = LicenseStatus.Licensed,
            Type = payload.LicenseType,
            CustomerName = payload.CustomerName ?? customerName,
            CustomerEmail = payload.CustomerEmail ?? customerEmail,
            ProductCode = payload.ProductCode,
            ActivatedOnUtc = now,
            ExpiryDateUtc = payload.ExpiryDateUtc,
            LastValidatedOnUtc = now
        };

        return LicenseActivationResult.Ok(activated, "License activated successfully. Thank you for purchasing Ixdevik.");
    }

    internal class SignedEnvelope
    {
        public string PayloadJson { get; set; } = string.Empty;
        public string SignatureBase64 { get; set; } = string.Empty;
    }
}
