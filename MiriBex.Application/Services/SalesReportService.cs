/*
 * Serves sales reports by checking the requested date range and then handing the call to the
 * report repository, whose result is returned unchanged. Each public method validates before
 * delegating, so an inverted range throws before the repository is reached. The financial summary
 * reuses the date-summary path, and null filters pass through as given.
 */
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Interfaces;

namespace MiriBex.Application.Services;

public class SalesReportService : ISalesReportService
{
    private readonly IReportRepository _repository;

    public SalesReportService(IReportRepository repository)
    {
        _repository = repository;
    }

    public Task<SalesSummaryReport> GetSalesByDateAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken = default)
    {
        ValidateRange(fromDate, toDate);
        return _repository.GetSalesSummaryAsync(fromDate, toDate, cancellationToken);
    }

    public Task<SalesSummaryReport> GetFinancialSummaryAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken = default)
    {
        // Same aggregation as the date summary.
        return GetSalesByDateAsync(fromDate, toDate, cancellationToken);
    }

    public Task<List<CustomerSalesReportRow>> GetSalesByCustomerAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default)
    {
        ValidateRange(fromDate, toDate);
        return _repository.GetSalesByCustomerAsync(fromDate, toDate, customerId, cancellationToken);
    }

    public Task<List<ProductSalesReportRow>> GetSalesByProductAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? productId,
        CancellationToken cancellationToken = default)
    {
        ValidateRange(fromDate, toDate);
        return _repository.GetSalesByProductAsync(fromDate, toDate, productId, cancellationToken);
    }

    /// <summary>
    /// Compares calendar dates only, so times within a day are ignored: day 5 at 18:00 to day 5 at
    /// 09:00 passes, while day 6 to day 5 throws. A missing bound on either side skips the check.
    /// </summary>
    private static void ValidateRange(DateTime? fromDate, DateTime? toDate)
    {
        if (fromDate.HasValue && toDate.HasValue && fromDate.Value.Date > toDate.Value.Date)
        {
            throw new ValidationException("From Date cannot be later than To Date.");
        }
    }
}
