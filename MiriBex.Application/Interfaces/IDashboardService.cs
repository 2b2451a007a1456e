using MiriBex.Application.DTOs;

namespace MiriBex.Application.Interfaces;

/// <summary>Loads dashboard KPIs and chart series for a selected period.</summary>
public interface IDashboardService
{
    Task<DashboardSummaryDto> GetSummaryAsync(
        DateTime? fromDate = null,
        DateTime? toDate = null,
        CancellationToken cancellationToken = default);
}
