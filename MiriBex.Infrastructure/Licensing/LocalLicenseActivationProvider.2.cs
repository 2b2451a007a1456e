/*
 * Turns a user-entered key into an activated LicenseInfo without any network call, and leaves
 * persisting it to the caller. After trimming, a key of at most 27 characters goes to the format
 * validator and becomes a lifetime license. A longer key is treated as a Base64 envelope that is
 * decoded, parsed, checked for the product code, signature-verified and checked for expiry, in
 * that order. Expected problems come back as Fail results with an error code rather than
 * exceptions. The method runs synchronously and wraps its result in a completed task.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;

namespace MiriBex.Infrastructure.Licensing
{
    /// <summary>
    /// Offline activation provider. Accepts either a short format key or a signed
    /// offline license blob, which is a Base64 JSON envelope of
    /// { PayloadJson, SignatureBase64 }.
    /// </summary>
    public class LocalLicenseActivationProvider : ILicenseActivationProvider
    {
        private readonly ILicenseSignatureVerifier _signatureVerifier;

        public LocalLicenseActivationProvider(ILicenseSignatureVerifier signatureVerifier)
        {
            _signatureVerifier = signatureVerifier;
        }

        public Task<LicenseActivationResult> ActivateAsync(string licenseKey, string customerName, string customerEmail, CancellationToken cancellationToken = default)
        {
            // Null, empty and whitespace-only input is rejected before trimming, so Trim below
            // never sees null.
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                return Task.FromResult(LicenseActivationResult.Fail("Please enter a license key.", "EMPTY_KEY"));
            }

            // The length is measured after trimming. For example, "  ABC  " counts as 3
            // characters.
            var key = licenseKey.Trim();

            try
            {
                // Length alone picks the path: 27 characters goes to the short-key check, 28 goes
                // to signed-blob parsing. An overlong short key therefore fails as
                // MALFORMED_PAYLOAD, not as a format error.
                return Task.FromResult(key.Length <= ShortKeyLength
                    ? ActivateShortKey(key, customerName, customerEmail)
                    : ActivateSignedPayload(key, customerName, customerEmail));
            }
            catch
            {
                // Catches anything the validator or verifier throws. The cancellation token is
                // never consulted.
                return Task.FromResult(LicenseActivationResult.Fail("License activation could not be completed. Please try again.", "UNEXPECTED"));
            }
        }

        private const int ShortKeyLength = 27;

        private static LicenseActivationResult ActivateShortKey(string key, string customerName, string customerEmail)
        {
            // Both the message and the code from the validator are passed through to the caller
            // unchanged.
            var validation = LicenseKeyFormatValidator.Validate(key);
            if (!validation.IsValid)
            {
                return LicenseActivationResult.Fail(validation.ErrorMessage, validation.ErrorCode);
            }

            var now = System.DateTime.UtcNow;
            // A short key always yields an activated lifetime license with no expiry. The key is
            // uppercased, and the customer details are taken from the arguments unchanged.
            var license = new LicenseInfo
            {
                LicenseKey = key.ToUpperInvariant(),
                Status = LicenseStatus.Activated,
                Type = LicenseType.Lifetime,
                CustomerName = customerName,
                CustomerEmail = customerEmail,
                ProductCode = "IXDEVIK-DESKTOP",
                ActivatedOnUtc = now,
                ExpiryDateUtc = null,
                LastValidatedOnUtc = now
            };

            return LicenseActivationResult.Ok(license, "License activated successfully. Thank you for purchasing Ixdevik.");
        }

        private LicenseActivationResult ActivateSignedPayload(string blob, string customerName, string customerEmail)
        {
            SignedEnvelope envelope;
            try
            {
                // The blob must be Base64 of UTF-8 JSON. Bad Base64 and bad JSON both land in the
                // same MALFORMED_PAYLOAD result.
                var envelopeBytes = System.Convert.FromBase64String(blob);
                envelope = JsonSerializer.Deserialize<SignedEnvelope>(Encoding.UTF8.GetString(envelopeBytes));
            }
            catch
            {
                return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
            }

            // A JSON null literal deserializes to a null envelope. Missing properties keep their
            // empty-string defaults, which this check also rejects.
            if (envelope == null || string.IsNullOrWhiteSpace(envelope.PayloadJson) || string.IsNullOrWhiteSpace(envelope.SignatureBase64))
            {
                return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
            }

            SignedLicensePayload payload;
            try
            {
                // The payload is a JSON string nested inside the envelope, so it is parsed
                // separately here.
                payload = JsonSerializer.Deserialize<SignedLicensePayload>(envelope.PayloadJson);
            }
            catch
            {
                return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
            }

            if (payload == null)
            {
                return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
            }

            // The comparison is ordinal, so the product code must match exactly, including case.
            if (!string.Equals(payload.ProductCode, "IXDEVIK-DESKTOP", StringComparison.Ordinal))
            {
                return LicenseActivationResult.Fail("This license is not valid for Ixdevik.", "WRONG_PRODUCT");
            }

            byte[] signatureBytes;
            try
            {
                signatureBytes = System.Convert.FromBase64String(envelope.SignatureBase64);
            }
            catch
            {
                return LicenseActivationResult.Fail("The license key format is invalid.", "MALFORMED_PAYLOAD");
            }

            // The signature is checked over the exact PayloadJson text from the envelope, not over
            // a re-serialized payload, so any change to that text causes a failure.
            if (!_signatureVerifier.Verify(envelope.PayloadJson, signatureBytes))
            {
                // Signature failure deliberately reads as a generic "invalid key" - never
                // tell an attacker which check failed.
                return LicenseActivationResult.Fail("The license key format is invalid.", "BAD_SIGNATURE");
            }

            var now = System.DateTime.UtcNow;
            // Only dates are compared, so an expiry on today's UTC date still passes. For example,
            // an expiry of 10th 00:00 checked at 10th 23:00 gives equal dates, and the license is
            // accepted.
            if (payload.ExpiryDateUtc.HasValue && payload.ExpiryDateUtc.Value.Date < now.Date)
            {
                return LicenseActivationResult.Fail("This license has expired.", "EXPIRED");
            }

            // Customer details from the signed payload take precedence; the form values fill in
            // only where the payload has null. The stored key is the payload's LicenseId, not the
            // blob.
            var license = new LicenseInfo
            {
                LicenseKey = payload.LicenseId,
                Status = LicenseStatus.Activated,
                Type = payload.LicenseType,
                CustomerName = payload.CustomerName ?? customerName,
                CustomerEmail = payload.CustomerEmail ?? customerEmail,
                ProductCode = payload.ProductCode,
                ActivatedOnUtc = now,
                ExpiryDateUtc = payload.ExpiryDateUtc,
                LastValidatedOnUtc = now
            };

            return LicenseActivationResult.Ok(license, "License activated successfully. Thank you for purchasing Ixdevik.");
        }

        /// <summary>
        /// Deserialized without options, so the JSON property names must match PayloadJson and
        /// SignatureBase64 with exact case.
        /// </summary>
        internal class SignedEnvelope
        {
            public string PayloadJson { get; set; } = string.Empty;
            public string SignatureBase64 { get; set; } = string.Empty;
        }
    }
}
