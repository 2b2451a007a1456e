using MiriBex.Application.Licensing;

namespace MiriBex.Application.Interfaces;

/// <summary>A stable hash that identifies this device to the licensing server.</summary>
public interface IDeviceFingerprintProvider
{
    string GetFingerprintHash();
}

/// <summary>Keeps the time of the last successful online licence validation.</summary>
public interface IOnlineValidationStateStore
{
    Task<DateTime?> GetLastSuccessfulValidationUtcAsync(CancellationToken cancellationToken = default);
    Task SetLastSuccessfulValidationUtcAsync(DateTime utc, CancellationToken cancellationToken = default);
    Task ClearAsync(CancellationToken cancellationToken = default);
}

/// <summary>Re-checks an online activation against the licensing server.</summary>
public interface IOnlineLicenseValidationService
{
    Task RunValidationCheckAsync(CancellationToken cancellationToken = default);
}

/// <summary>Releases this device's online activation on the licensing server.</summary>
public interface IOnlineDeviceDeactivationService
{
    Task<LicenseActivationResult> DeactivateCurrentDeviceAsync(CancellationToken cancellationToken = default);
}
