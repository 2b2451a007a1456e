/*
 * Declares two outstanding-balance reports, per customer and by aging, both computed as of a given
 * date and optionally limited to one customer.
 */
using MiriBex.Application.DTOs.Reports;

namespace MiriBex.Application.Interfaces;

public interface IOutstandingReportService
{
    Task<List<CustomerOutstandingReportRow>> GetCustomerOutstandingAsync(
        DateTime asOfDate,
        int? customerId,
        CancellationToken cancellationToken = default);

    Task<List<AgingReportRow>> GetOutstandingAgingAsync(
        DateTime asOfDate,
        int? customerId,
        CancellationToken cancellationToken = default);
}
