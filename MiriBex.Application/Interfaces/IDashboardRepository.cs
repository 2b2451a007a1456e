using MiriBex.Application.DTOs;

namespace MiriBex.Application.Interfaces;

/// <summary>Read-only aggregate queries for dashboard KPIs and timelines.</summary>
public interface IDashboardRepository
{
    Task<DashboardSummaryDto> GetFinancialSummaryAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken = default);
}
