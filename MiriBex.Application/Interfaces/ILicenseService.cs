/*
 * Declares the license lifecycle: reading status, activating with a key and optional customer
 * details, deactivating and validating a key, plus synchronous helpers that classify a possibly
 * null LicenseInfo.
 */
using MiriBex.Application.Licensing;

namespace MiriBex.Application.Interfaces;

public interface ILicenseService
{
    Task<LicenseInfo> GetLicenseStatusAsync(CancellationToken cancellationToken = default);
    Task<LicenseActivationResult> ActivateLicenseAsync(
        string licenseKey,
        string? customerName,
        string? customerEmail,
        CancellationToken cancellationToken = default);
    Task<LicenseActivationResult> DeactivateLicenseAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike GetLicenseStatusAsync, this returns LicenseInfo?, so callers must handle null.
    /// </summary>
    Task<LicenseInfo?> GetCurrentLicenseAsync(CancellationToken cancellationToken = default);
    bool IsLicensed(LicenseInfo? license);
    bool IsTrial(LicenseInfo? license);
    bool IsExpired(LicenseInfo? license);
    int GetDaysRemaining(LicenseInfo? license);

    Task<LicenseValidationResult> ValidateLicenseAsync(
        string licenseKey,
        CancellationToken cancellationToken = default);
}
