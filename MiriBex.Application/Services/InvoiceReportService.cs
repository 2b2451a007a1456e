/*
 * Builds invoice report lists for a date range, an optional customer and a status filter. Every
 * public method validates the range first. The summary and outstanding paths then load issued rows
 * through one shared helper, which stamps a payment status on each row using today's date, and
 * filter those rows in memory. The per-status getters all delegate to GetInvoiceSummaryAsync and
 * take one half of its tuple. The void path instead asks the repository for void rows directly.
 * The repository is the only state held, so the calls can run in any order.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Interfaces;

namespace MiriBex.Application.Services;

/// <summary>
/// Application implementation of <see cref="IInvoiceReportService"/>. Validates the range, loads
/// issued rows through <see cref="IReportRepository"/>, classifies each one's
/// <see cref="PaymentStatusView"/>, then filters - there is no single WHERE-clause filter for the
/// paid/partial/unpaid/overdue statuses because those all depend on balance and due date.
/// </summary>
public class InvoiceReportService : IInvoiceReportService
{
    private readonly IReportRepository _repository;

    public InvoiceReportService(IReportRepository repository) => _repository = repository;

    /// <summary>
    /// Returns a pair in which only one list is filled. A Void filter yields an empty issued list
    /// plus the void rows, and any other filter yields the filtered issued rows plus an empty void
    /// list, so callers never get null in either slot.
    /// </summary>
    public async Task<(List<InvoiceReportRow> Issued, List<VoidInvoiceReportRow> Void)> GetInvoiceSummaryAsync(
        DateTime? fromDate, DateTime? toDate, int? customerId,
        InvoiceReportStatusFilter statusFilter, CancellationToken cancellationToken = default)
    {
        ValidateRange(fromDate, toDate);

        // Void has no dynamic status, so it doesn't need the issued-rows query at all.
        if (statusFilter == InvoiceReportStatusFilter.Void)
        {
            var voidRows = await _repository.GetVoidInvoiceRowsAsync(fromDate, toDate, customerId, cancellationToken);
            return (new List<InvoiceReportRow>(), voidRows);
        }

        var rows = await LoadClassifiedIssuedRowsAsync(fromDate, toDate, customerId, cancellationToken);
        return (FilterByStatus(rows, statusFilter), new List<VoidInvoiceReportRow>());
    }

    public async Task<List<InvoiceReportRow>> GetPaidInvoicesAsync(DateTime? fromDate, DateTime? toDate,
        int? customerId, CancellationToken cancellationToken = default) =>
        (await GetInvoiceSummaryAsync(fromDate, toDate, customerId, InvoiceReportStatusFilter.Paid, cancellationToken)).Issued;

    public async Task<List<InvoiceReportRow>> GetUnpaidInvoicesAsync(DateTime? fromDate, DateTime? toDate,
        int? customerId, CancellationToken cancellationToken = default) =>
        (await GetInvoiceSummaryAsync(fromDate, toDate, customerId, InvoiceReportStatusFilter.Unpaid, cancellationToken)).Issued;

    public async Task<List<InvoiceReportRow>> GetPartiallyPaidInvoicesAsync(DateTime? fromDate, DateTime? toDate,
        int? customerId, CancellationToken cancellationToken = default) =>
        (await GetInvoiceSummaryAsync(fromDate, toDate, customerId, InvoiceReportStatusFilter.PartiallyPaid, cancellationToken)).Issued;

    public async Task<List<InvoiceReportRow>> GetOverdueInvoicesAsync(DateTime? fromDate, DateTime? toDate,
        int? customerId, CancellationToken cancellationToken = default) =>
        (await GetInvoiceSummaryAsync(fromDate, toDate, customerId, InvoiceReportStatusFilter.Overdue, cancellationToken)).Issued;

    public async Task<List<VoidInvoiceReportRow>> GetVoidInvoicesAsync(DateTime? fromDate, DateTime? toDate,
        int? customerId, CancellationToken cancellationToken = default) =>
        (await GetInvoiceSummaryAsync(fromDate, toDate, customerId, InvoiceReportStatusFilter.Void, cancellationToken)).Void;

    public async Task<List<InvoiceReportRow>> GetInvoiceOutstandingAsync(DateTime? fromDate, DateTime? toDate,
        int? customerId, InvoiceReportStatusFilter? statusFilter = null, CancellationToken cancellationToken = default)
    {
        ValidateRange(fromDate, toDate);
        var rows = await LoadClassifiedIssuedRowsAsync(fromDate, toDate, customerId, cancellationToken);
        // Rows with a zero or negative outstanding amount are dropped before the optional status
        // filter, so the status filter only narrows rows that still carry a positive balance.
        var outstanding = rows.Where(r => r.OutstandingAmount > 0).ToList();
        // A null filter returns every outstanding row. A value goes through FilterByStatus, where
        // Void or any value without its own case falls to the default arm and leaves the rows
        // unfiltered.
        return statusFilter is null ? outstanding : FilterByStatus(outstanding, statusFilter.Value);
    }

    /// <summary>
    /// Loads every non-void invoice through the repository, then classifies each one's
    /// PaymentStatus against today's date. Extracted so GetInvoiceSummaryAsync and
    /// GetInvoiceOutstandingAsync share exactly one place doing this, rather than duplicating it.
    /// </summary>
    private async Task<List<InvoiceReportRow>> LoadClassifiedIssuedRowsAsync(DateTime? fromDate,
        DateTime? toDate, int? customerId, CancellationToken cancellationToken)
    {
        var rows = await _repository.GetIssuedInvoiceRowsAsync(fromDate, toDate, customerId, cancellationToken);
        // Today is read once, so every row in a batch is classified against the same local date
        // even if the loop runs across midnight.
        var today = DateTime.Today;
        foreach (var row in rows)
            row.PaymentStatus = PaymentStatusCalculator.Determine(row.TotalAmount, row.PaidAmount, row.DueDate, today);
        return rows;
    }

    /// <summary>Maps a status filter to its rows.</summary>
    private static List<InvoiceReportRow> FilterByStatus(List<InvoiceReportRow> rows,
        InvoiceReportStatusFilter statusFilter) => statusFilter switch
    {
        InvoiceReportStatusFilter.AllIssued => rows,
        InvoiceReportStatusFilter.Paid => rows.Where(r => r.PaymentStatus == PaymentStatusView.Paid).ToList(),
        InvoiceReportStatusFilter.PartiallyPaid => rows.Where(r => r.PaymentStatus == PaymentStatusView.PartiallyPaid).ToList(),
        InvoiceReportStatusFilter.Unpaid => rows.Where(r => r.PaymentStatus == PaymentStatusView.Unpaid).ToList(),
        InvoiceReportStatusFilter.Overdue => rows.Where(r => r.PaymentStatus == PaymentStatusView.Overdue).ToList(),
        _ => rows
    };

    /// <summary>
    /// Only the calendar dates are compared, so a from value later in the day than a to value on
    /// the same date passes. The check runs only when both ends are given, so an open-ended range
    /// is accepted.
    /// </summary>
    private static void ValidateRange(DateTime? fromDate, DateTime? toDate)
    {
        if (fromDate is not null && toDate is not null && fromDate.Value.Date > toDate.Value.Date)
            throw new ValidationException("From Date cannot be later than To Date.");
    }
}
