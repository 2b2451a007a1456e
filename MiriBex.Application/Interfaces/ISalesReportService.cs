/*
 * Declares sales reporting over an optional date range: by date, a financial summary, by customer
 * and by product, the last two optionally limited to one id.
 */
using MiriBex.Application.DTOs.Reports;

namespace MiriBex.Application.Interfaces;

public interface ISalesReportService
{
    /// <summary>
    /// The by-date report and the financial summary both return the same SalesSummaryReport type.
    /// </summary>
    Task<SalesSummaryReport> GetSalesByDateAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken = default);
    Task<SalesSummaryReport> GetFinancialSummaryAsync(DateTime? fromDate, DateTime? toDate, CancellationToken cancellationToken = default);
    Task<List<CustomerSalesReportRow>> GetSalesByCustomerAsync(DateTime? fromDate, DateTime? toDate, int? customerId, CancellationToken cancellationToken = default);
    Task<List<ProductSalesReportRow>> GetSalesByProductAsync(DateTime? fromDate, DateTime? toDate, int? productId, CancellationToken cancellationToken = default);
}
