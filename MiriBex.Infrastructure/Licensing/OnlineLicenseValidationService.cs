/*
 * Re-checks the stored online activation against the licensing backend and updates the local
 * license from the answer. RunValidationCheckAsync loads the license and posts its activation id
 * with this device's fingerprint hash. A failed send, a null body or an unverified body goes to
 * HandleUnreachableAsync; a non-success status goes to RevertToTrialAsync; a verified signed
 * payload is copied into a clone of the license and saved. The last-success timestamp in the
 * validation state store is the grace anchor. It is written only after a verified response and
 * cleared whenever the license is reverted.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;

namespace MiriBex.Infrastructure.Licensing;

/// <summary>
/// Validates the locally stored license against the LicensingWebApp backend,
/// applying the offline grace window
/// (<see cref="OnlineLicenseConfiguration.OfflineGracePeriod"/>) when the backend is unreachable.
/// </summary>
public class OnlineLicenseValidationService : IOnlineLicenseValidationService
{
    private readonly HttpClient _httpClient;
    private readonly ILicenseStore _licenseStore;
    private readonly ILicenseService _licenseService;
    private readonly ILicenseSignatureVerifier _signatureVerifier;
    private readonly IDeviceFingerprintProvider _fingerprintProvider;
    private readonly IOnlineValidationStateStore _validationStateStore;

    public OnlineLicenseValidationService(
        HttpClient httpClient,
        ILicenseStore licenseStore,
        ILicenseService licenseService,
        ILicenseSignatureVerifier signatureVerifier,
        IDeviceFingerprintProvider fingerprintProvider,
        IOnlineValidationStateStore validationStateStore)
    {
        _httpClient = httpClient;
        _licenseStore = licenseStore;
        _licenseService = licenseService;
        _signatureVerifier = signatureVerifier;
        _fingerprintProvider = fingerprintProvider;
        _validationStateStore = validationStateStore;
    }

    public async Task RunValidationCheckAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var current = await _licenseStore.LoadAsync(cancellationToken);
            // The pattern binds activationId only when LoadAsync returned a license with a
            // non-null ActivationId, so a null license takes the same early return and no request
            // is sent.
            if (current?.ActivationId is not { } activationId)
            {
                // No online activation on this PC — nothing to validate (Trial / SelfContained).
                return;
            }

            var request = new OnlineValidateRequest
            {
                ActivationId = activationId,
                DeviceFingerprintHash = _fingerprintProvider.GetFingerprintHash()
            };

            HttpResponseMessage httpResponse;
            // Only the send is guarded here, so a connection error or a timeout from the client's
            // configured timeout counts as unreachable. Errors after the response arrives fall to
            // the outer catch instead.
            try
            {
                httpResponse = await _httpClient.PostAsJsonAsync(
                    "/api/license/validate", request, OnlineHttpJson.Options, cancellationToken);
            }
            catch
            {
                // Network failed / LicensingWebApp unreachable -> offline grace decision.
                await HandleUnreachableAsync(cancellationToken);
                return;
            }

            // Disposes the response on every exit from this block, including the early returns.
            using (httpResponse)
            {
                // Any non-success status reverts at once, without consulting the grace window.
                if (!httpResponse.IsSuccessStatusCode)
                {
                    // Wrong PC, revoked, device limit exceeded, or expired on the server.
                    await RevertToTrialAsync(cancellationToken);
                    return;
                }

                // Invalid JSON throws here and is swallowed by the outer catch, leaving the
                // license unchanged; only a null body or a failed decode or signature check
                // reaches the grace decision below.
                var body = await httpResponse.Content.ReadFromJsonAsync<OnlineValidateResponse>(OnlineHttpJson.Options, cancellationToken);
                if (body == null || !SignedLicensePayloadReader.TryDecodeAndVerify(body.SignedPayloadBase64, _signatureVerifier, out var signedPayload)
                    || signedPayload == null)
                {
                    // Malformed positive response — treat as unreachable (grace).
                    await HandleUnreachableAsync(cancellationToken);
                    return;
                }

                var utcNow = DateTime.UtcNow;
                // The clone keeps fields the payload does not carry. Type and expiry are taken
                // from the payload as is, while name and email keep the stored values when the
                // payload has null.
                var updated = current.Clone();
                updated.Status = LicenseStatus.Licensed;
                updated.Type = signedPayload.LicenseType;
                updated.CustomerName = signedPayload.CustomerName ?? current.CustomerName;
                updated.CustomerEmail = signedPayload.CustomerEmail ?? current.CustomerEmail;
                updated.ExpiryDateUtc = signedPayload.ExpiryDateUtc;
                updated.LastKnownDateUtc = utcNow;
                updated.LastValidatedOnUtc = utcNow;
                // A verified response clears the rollback flag and stamps both date fields with
                // the same utcNow.
                updated.ClockRollbackDetected = false;
                await _licenseStore.SaveAsync(updated, cancellationToken);

                // Written after the license is saved, so if SaveAsync throws, the outer catch
                // skips this and the previous anchor stays.
                await _validationStateStore.SetLastSuccessfulValidationUtcAsync(utcNow, cancellationToken);
            }
        }
        catch
        {
            // Never let a validation check throw into the caller.
        }
    }

    /// <summary>
    /// Keeps the current license while inside the grace window measured from the last successful
    /// validation, otherwise reverts. With no stored timestamp the anchor is the current time, so
    /// the check passes and nothing is changed.
    /// </summary>
    private async Task HandleUnreachableAsync(CancellationToken cancellationToken)
    {
        var lastSuccess = await _validationStateStore.GetLastSuccessfulValidationUtcAsync(cancellationToken);
        var utcNow = DateTime.UtcNow;
        // No record yet (very first online activation) -> start grace from now.
        var anchor = lastSuccess ?? utcNow;
        // With last success at T and grace period G, a run before T+G keeps the license, and a run
        // at or after T+G reverts, because the comparison is strict.
        if (utcNow < anchor + OnlineLicenseConfiguration.OfflineGracePeriod)
        {
            return; // Grace still active; keep the existing license state.
        }

        await RevertToTrialAsync(cancellationToken);
    }

    /// <summary>
    /// If deactivation throws, the clear is skipped and the old anchor remains; clearing afterwards
    /// means a later activation starts without a stale timestamp.
    /// </summary>
    private async Task RevertToTrialAsync(CancellationToken cancellationToken)
    {
        await _licenseService.DeactivateLicenseAsync(cancellationToken);
        await _validationStateStore.ClearAsync(cancellationToken);
    }
}
