/*
 * Persists LicenseInfo: SaveAsync writes one, and LoadAsync returns LicenseInfo?, so callers must
 * handle null.
 */
using MiriBex.Application.Licensing;

namespace MiriBex.Application.Interfaces;

public interface ILicenseStore
{
    Task<LicenseInfo?> LoadAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(LicenseInfo license, CancellationToken cancellationToken = default);
}
