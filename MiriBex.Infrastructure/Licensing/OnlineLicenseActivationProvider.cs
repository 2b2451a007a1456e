/*
 * Activates a key against the online licensing server and builds the local license from the
 * server's signed reply. The key is trimmed, upper-cased and format-checked locally, then posted
 * with this device's fingerprint hash and machine name. A success reply must carry a signed
 * payload that passes verification and names the expected product code. The resulting license
 * records the server's ActivationId, which the device deactivation service later sends back. Error
 * replies are mapped to user messages through their errorCode, and the wire types and JSON options
 * below serve both services.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;
using System.Net.Http.Json;

namespace MiriBex.Infrastructure.Licensing;

public class OnlineLicenseActivationProvider : ILicenseActivationProvider
{
    private readonly HttpClient _httpClient;
    private readonly ILicenseSignatureVerifier _signatureVerifier;
    private readonly IDeviceFingerprintProvider _fingerprintProvider;

    public OnlineLicenseActivationProvider(
        HttpClient httpClient,
        ILicenseSignatureVerifier signatureVerifier,
        IDeviceFingerprintProvider fingerprintProvider)
    {
        _httpClient = httpClient;
        _signatureVerifier = signatureVerifier;
        _fingerprintProvider = fingerprintProvider;
    }

    public async Task<LicenseActivationResult> ActivateAsync(string licenseKey, string? customerName, string? customerEmail, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            return LicenseActivationResult.Fail("Please enter a license key.", "EMPTY_KEY");
        }

        // Normalizing before validation means the same upper-cased key is both checked and sent,
        // so lower-case input is accepted whenever its upper-case form passes.
        var normalizedKey = licenseKey.Trim().ToUpperInvariant();
        var formatResult = LicenseKeyFormatValidator.Validate(normalizedKey);
        if (!formatResult.IsValid)
        {
            return LicenseActivationResult.Fail(formatResult.ErrorMessage, formatResult.ErrorCode);
        }

        try
        {
            // MachineLabel is Environment.MachineName, sent alongside the fingerprint hash.
            var request = new OnlineActivateRequest
            {
                LicenseKey = normalizedKey,
                DeviceFingerprintHash = _fingerprintProvider.GetFingerprintHash(),
                MachineLabel = Environment.MachineName
            };

            // The using declaration disposes the response on every exit from the try block,
            // including the early error returns.
            using var httpResponse = await _httpClient.PostAsJsonAsync(
                "/api/license/activate",
                request,
                OnlineHttpJson.Options,
                cancellationToken);

            if (!httpResponse.IsSuccessStatusCode)
            {
                return await BuildErrorResultAsync(httpResponse, cancellationToken);
            }

            // A null body or an empty SignedPayloadBase64 yields MALFORMED_RESPONSE, so no license
            // is built from a reply that lacks a signed payload.
            var body = await httpResponse.Content.ReadFromJsonAsync<OnlineActivateResponse>(
                OnlineHttpJson.Options, cancellationToken);

            if (body is null || string.IsNullOrWhiteSpace(body.SignedPayloadBase64))
            {
                return LicenseActivationResult.Fail("License activation could not be completed. Please try again.", "MALFORMED_RESPONSE");
            }

            // A false result and a null payload both count as BAD_SIGNATURE.
            if (!SignedLicensePayloadReader.TryDecodeAndVerify(body.SignedPayloadBase64, _signatureVerifier, out var payload) || payload is null)
            {
                return LicenseActivationResult.Fail("The license key format is invalid.", "BAD_SIGNATURE");
            }

            if (!string.Equals(payload.ProductCode, "IXDEVIK-DESKTOP", StringComparison.Ordinal))
            {
                return LicenseActivationResult.Fail("This license is not valid for Ixdevik.", "WRONG_PRODUCT");
            }

            var now = DateTime.UtcNow;
            // ActivationId is taken from the reply body, outside the signed payload. Type, expiry,
            // identity and product come from the verified payload, with the user's name and email
            // used only where the payload has none.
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
                LastValidatedOnUtc = now,
                ActivationId = body.ActivationId
            };

            return LicenseActivationResult.Ok(activated, "License activated successfully. Thank you for purchasing Ixdevik.");
        }
        catch (Exception)
        {
            return LicenseActivationResult.Fail(
                "Could not reach the Ixdevik licensing server. Please check your internet connection and try again.",
                "NETWORK_ERROR");
        }
    }

    /// <summary>
    /// Reads an optional errorCode from a failure reply. If the body is not JSON or lacks the
    /// field, the result gets the generic message and the UNEXPECTED code. For example,
    /// ACTIVATION_LIMIT_REACHED maps to the device-limit message and keeps that code.
    /// </summary>
    private static async Task<LicenseActivationResult> BuildErrorResultAsync(HttpResponseMessage httpResponse, CancellationToken cancellationToken)
    {
        string? errorCode = null;
        try
        {
            var error = await httpResponse.Content.ReadFromJsonAsync<OnlineErrorResponse>(
                OnlineHttpJson.Options,
                cancellationToken);
            errorCode = error?.ErrorCode;
        }
        catch
        {
            // Non-JSON error body; fall through to a generic message below.
        }

        return LicenseActivationResult.Fail(FriendlyMessageFor(errorCode), errorCode ?? "UNEXPECTED");
    }

    private static string FriendlyMessageFor(string? errorCode) => errorCode switch
    {
        "INVALID_LICENSE" => "This license key is not valid.",
        "LICENSE_REVOKED" => "This license has been revoked.",
        "LICENSE_SUSPENDED" => "This license has been suspended.",
        "ACTIVATION_LIMIT_REACHED" => "This license has already been activated on the maximum number of devices allowed. Deactivate another device first, or contact support.",
        _ => "License activation could not be completed. Please try again."
    };
}

/// <summary>Wire contract for the online licensing endpoints.</summary>
internal sealed class OnlineActivateRequest
{
    public string LicenseKey { get; set; } = string.Empty;
    public string DeviceFingerprintHash { get; set; } = string.Empty;
    public string? MachineLabel { get; set; }
}

/// <summary>
/// Success reply of the activate endpoint: an activation identifier plus a base64 signed payload
/// that must verify before any of it is used.
/// </summary>
internal sealed class OnlineActivateResponse
{
    public Guid ActivationId { get; set; }
    public string SignedPayloadBase64 { get; set; } = string.Empty;
}

internal sealed class OnlineValidateRequest
{
    public Guid ActivationId { get; set; }
    public string DeviceFingerprintHash { get; set; } = string.Empty;
}

internal sealed class OnlineValidateResponse
{
    public string SignedPayloadBase64 { get; set; } = string.Empty;
}

/// <summary>
/// Proof-of-device request used for deactivation; kept here alongside the other
/// wire-contract types for this namespace.
/// </summary>
internal sealed class OnlineDeactivateRequest
{
    /// <summary>
    /// Filled from the stored license's ActivationId, which the online activation provider set from
    /// OnlineActivateResponse.
    /// </summary>
    public Guid ActivationId { get; set; }
    public string DeviceFingerprintHash { get; set; } = string.Empty;
}

internal sealed class OnlineErrorResponse
{
    public string? ErrorCode { get; set; }
}

internal static class OnlineHttpJson
{
    /// <summary>
    /// Web defaults give camelCase names on write and case-insensitive matching on read. Both
    /// services use this one instance for requests, replies and error bodies.
    /// </summary>
    public static readonly System.Text.Json.JsonSerializerOptions Options = new(System.Text.Json.JsonSerializerDefaults.Web);
}
