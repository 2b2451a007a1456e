/*
 * Unwraps a base64 envelope holding payload JSON and its base64 signature. It checks the signature
 * over the exact payload text and only then parses that text into a SignedLicensePayload. Any
 * failure at any step leaves payload null and returns false.
 */
using System.Text;
using System.Text.Json;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Shared decode + signature-verification helper for a License Portal v2 signed response
/// (SignedPayloadBase64 wraps <c>{ PayloadJson, SignatureBase64 }</c>).
/// </summary>
internal static class SignedLicensePayloadReader
{
    /// <summary>
    /// Read with default System.Text.Json options, so the JSON property names must match
    /// PayloadJson and SignatureBase64 with the same casing.
    /// </summary>
    private sealed class SignedEnvelope
    {
        public string PayloadJson { get; set; } = string.Empty;
        public string SignatureBase64 { get; set; } = string.Empty;
    }

    public static bool TryDecodeAndVerify(string signedPayloadBase64, ILicenseSignatureVerifier signatureVerifier, out SignedLicensePayload? payload)
    {
        payload = null;
        try
        {
            var envelopeJson = Encoding.UTF8.GetString(Convert.FromBase64String(signedPayloadBase64));
            var envelope = JsonSerializer.Deserialize<SignedEnvelope>(envelopeJson);
            if (envelope == null || string.IsNullOrWhiteSpace(envelope.PayloadJson) || string.IsNullOrWhiteSpace(envelope.SignatureBase64))
            {
                return false;
            }

            var signatureBytes = Convert.FromBase64String(envelope.SignatureBase64);
            // Verification runs on the raw PayloadJson string before parsing, so parsed values are
            // used only when the signed text itself checks out.
            if (!signatureVerifier.Verify(envelope.PayloadJson, signatureBytes))
            {
                return false;
            }

            // A payload that is the JSON literal null parses to null and returns false; invalid
            // base64 or JSON throws into the catch.
            var parsed = JsonSerializer.Deserialize<SignedLicensePayload>(envelope.PayloadJson);
            if (parsed == null)
            {
                return false;
            }

            payload = parsed;
            return true;
        }
        catch
        {
            return false;
        }
    }
}
