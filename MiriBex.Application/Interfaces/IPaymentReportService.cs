/*
 * Declares payment reporting: detail rows filtered by optional date range, customer and method,
 * and a per-method summary over an optional date range.
 */
using MiriBex.Application.DTOs.Reports;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface IPaymentReportService
{
    /// <summary>
    /// includeVoidInvoicePayments defaults to false when the caller omits it.
    /// </summary>
    Task<List<PaymentReportRow>> GetPaymentReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        PaymentMethod? method,
        bool includeVoidInvoicePayments = false,
        CancellationToken cancellationToken = default);

    Task<List<PaymentMethodSummaryRow>> GetPaymentMethodSummaryAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken = default);
}
