/*
 * Gives access to company settings through DTOs. IsSetupCompleteAsync lets callers ask whether
 * setup is done without reading the settings themselves.
 */
using MiriBex.Application.DTOs;

namespace MiriBex.Application.Interfaces;

public interface ICompanySettingsService
{
    Task<CompanySettingsDto?> GetAsync(CancellationToken cancellationToken = default);

    Task<CompanySettingsDto> SaveAsync(CompanySettingsDto dto, CancellationToken cancellationToken = default);

    Task<bool> IsSetupCompleteAsync(CancellationToken cancellationToken = default);
}
