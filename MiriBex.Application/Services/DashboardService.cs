/*
 * Passes the optional date range and cancellation token straight to the dashboard repository and
 * returns its summary unchanged, with no filtering or arithmetic here.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;

namespace MiriBex.Application.Services;

/// <summary>
/// Assembles the dashboard summary by delegating the aggregation queries to <see cref="IDashboardRepository"/>.
/// </summary>
public class DashboardService : IDashboardService
{
    private readonly IDashboardRepository _dashboardRepository;

    public DashboardService(IDashboardRepository dashboardRepository)
    {
        _dashboardRepository = dashboardRepository;
    }

    /// <summary>
    /// Null dates are forwarded as null; the repository decides how an open range is treated.
    /// </summary>
    public Task<DashboardSummaryDto> GetSummaryAsync(
        DateTime? fromDate = null,
        DateTime? toDate = null,
        CancellationToken cancellationToken = default)
        => _dashboardRepository.GetFinancialSummaryAsync(fromDate, toDate, cancellationToken);
}
