/*
 * Loads and saves company settings. GetAsync may return null, and UpsertAsync returns the saved
 * entity.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface ICompanySettingsRepository
{
    Task<CompanySettings?> GetAsync(CancellationToken cancellationToken = default);

    Task<CompanySettings> UpsertAsync(CompanySettings settings, CancellationToken cancellationToken = default);
}
