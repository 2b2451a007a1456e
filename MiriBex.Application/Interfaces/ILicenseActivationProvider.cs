/*
 * Declares one asynchronous call that activates a license key, with optional customer name and
 * email, and returns a LicenseActivationResult.
 */
using MiriBex.Application.Licensing;

namespace MiriBex.Application.Interfaces;

public interface ILicenseActivationProvider
{
    Task<LicenseActivationResult> ActivateAsync(
        string licenseKey,
        string? customerName,
        string? customerEmail,
        CancellationToken cancellationToken = default);
}
