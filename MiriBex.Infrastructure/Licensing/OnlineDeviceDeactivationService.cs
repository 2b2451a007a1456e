/*
 * Releases this device's online activation on the licensing server, then clears it locally. The
 * stored license is loaded, and its ActivationId is posted with this device's fingerprint hash.
 * Only after a success status is a copy of the license saved without ActivationId and the online
 * validation state cleared. A missing activation, a network failure or a server error each return
 * a failure and leave local state untouched. A local save failure after the server accepted is
 * reported separately as LOCAL_STATE_SAVE_FAILED.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Application.Licensing;
using System.Net.Http.Json;

namespace MiriBex.Infrastructure.Licensing;

public class OnlineDeviceDeactivationService : IOnlineDeviceDeactivationService
{
    private readonly HttpClient _httpClient;
    private readonly ILicenseStore _licenseStore;
    private readonly IDeviceFingerprintProvider _fingerprintProvider;
    private readonly IOnlineValidationStateStore _validationStateStore;

    public OnlineDeviceDeactivationService(
        HttpClient httpClient,
        ILicenseStore licenseStore,
        IDeviceFingerprintProvider fingerprintProvider,
        IOnlineValidationStateStore validationStateStore)
    {
        _httpClient = httpClient;
        _licenseStore = licenseStore;
        _fingerprintProvider = fingerprintProvider;
        _validationStateStore = validationStateStore;
    }

    public async Task<LicenseActivationResult> DeactivateCurrentDeviceAsync(CancellationToken cancellationToken = default)
    {
        LicenseInfo? current;
        try
        {
            current = await _licenseStore.LoadAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            LicenseDiagnostics.LogFailure("DeactivateCurrentDevice", ex);
            return LicenseActivationResult.Fail(
                "Deactivation could not be completed. Your current activation has not been changed.",
                "UNEXPECTED");
        }

        // A missing license file and a license without an ActivationId, such as one from the
        // offline provider, both fail here with NO_ACTIVATION before any network call.
        if (current?.ActivationId is not { } activationId)
        {
            return LicenseActivationResult.Fail(
                "This device does not have an online activation to deactivate.",
                "NO_ACTIVATION");
        }

        var request = new OnlineDeactivateRequest
        {
            ActivationId = activationId,
            DeviceFingerprintHash = _fingerprintProvider.GetFingerprintHash()
        };

        HttpResponseMessage httpResponse;
        try
        {
            // The relative path resolves against the injected HttpClient's BaseAddress. Any
            // exception from the send, including cancellation or a timeout, is reported as
            // NETWORK_ERROR.
            httpResponse = await _httpClient.PostAsJsonAsync(
                "/api/license/deactivate",
                request,
                OnlineHttpJson.Options,
                cancellationToken);
        }
        catch (Exception)
        {
            return LicenseActivationResult.Fail(
                "We couldn't reach the licensing server. This device has not been deactivated.",
                "NETWORK_ERROR");
        }

        using (httpResponse)
        {
            if (!httpResponse.IsSuccessStatusCode)
            {
                // The server's errorCode is read with the web JSON options, so matching is
                // case-insensitive. An unreadable or missing body leaves it null, which gives the
                // generic message and the UNEXPECTED code. For example, errorCode
                // ACTIVATION_NOT_FOUND yields the already-deactivated message and keeps that code.
                string? errorCode = null;
                try
                {
                    var error = await httpResponse.Content.ReadFromJsonAsync<OnlineErrorResponse>(
                        OnlineHttpJson.Options, cancellationToken);
                    errorCode = error?.ErrorCode;
                }
                catch
                {
                    // Non-JSON error body; fall through to a generic failure.
                }

                return LicenseActivationResult.Fail(FriendlyMessageFor(errorCode), errorCode ?? "UNEXPECTED");
            }

            // Local state changes only after the server has accepted the deactivation, so a failed
            // request never strips the ActivationId that a retry needs.
            var updated = current.Clone();
            updated.ActivationId = null;

            try
            {
                await _licenseStore.SaveAsync(updated, cancellationToken);
            }
            catch (Exception ex)
            {
                LicenseDiagnostics.LogFailure("DeactivateCurrentDevice", ex);
                return LicenseActivationResult.Fail(
                    "This device was deactivated on the server, but the local status could not be saved. Please try again.",
                    "LOCAL_STATE_SAVE_FAILED");
            }

            // The validation state is cleared only once the updated license has been saved, so a
            // failed save returns before touching it.
            await _validationStateStore.ClearAsync(cancellationToken);
            return LicenseActivationResult.Ok(
                updated,
                "This device has been deactivated successfully. You can now activate Ixdevik on another device.");
        }
    }

    /// <summary>
    /// A null or unrecognised code falls through to the generic retry message.
    /// </summary>
    private static string FriendlyMessageFor(string? errorCode) => errorCode switch
    {
        "ACTIVATION_NOT_FOUND" => "This device's activation could not be found. It may already be deactivated.",
        "DEVICE_MISMATCH" => "This device could not be verified against the server record. Please contact support.",
        _ => "The device could not be deactivated. Please try again."
    };

    // Shared wire-contract types (OnlineActivateRequest/Response, OnlineValidateRequest/Response) live
    // in OnlineLicenseActivationProvider.cs alongside OnlineErrorResponse/OnlineHttpJson.
}
