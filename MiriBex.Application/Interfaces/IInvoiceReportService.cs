/*
 * Read-only invoice report queries, each filtered by an optional date range and an optional
 * customer. GetInvoiceSummaryAsync returns issued and void rows in separate lists, because void
 * rows use their own row type. The other methods each return a single group of invoices.
 */
using MiriBex.Application.DTOs.Reports;

namespace MiriBex.Application.Interfaces;

/// <summary>Period-filtered invoice reports (read-only).</summary>
public interface IInvoiceReportService
{
    Task<(List<InvoiceReportRow> Issued, List<VoidInvoiceReportRow> Void)> GetInvoiceSummaryAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        InvoiceReportStatusFilter statusFilter,
        CancellationToken cancellationToken = default);

    Task<List<InvoiceReportRow>> GetPaidInvoicesAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default);

    Task<List<InvoiceReportRow>> GetUnpaidInvoicesAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default);

    Task<List<InvoiceReportRow>> GetPartiallyPaidInvoicesAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default);

    Task<List<InvoiceReportRow>> GetOverdueInvoicesAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns VoidInvoiceReportRow rather than InvoiceReportRow, so void invoices never share a
    /// row type with the issued lists.
    /// </summary>
    Task<List<VoidInvoiceReportRow>> GetVoidInvoicesAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the summary method, the status filter here is nullable and defaults to null, so
    /// callers may leave it out.
    /// </summary>
    Task<List<InvoiceReportRow>> GetInvoiceOutstandingAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        InvoiceReportStatusFilter? statusFilter = null,
        CancellationToken cancellationToken = default);
}
