/*
 * Validates a date range and forwards payment-report queries to the report repository, where the
 * filtering, grouping and totals for both reports happen.
 */
using MiriBex.Application.DTOs.Reports;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Services;

public class PaymentReportService : IPaymentReportService
{
    private readonly IReportRepository _repository;

    public PaymentReportService(IReportRepository repository)
    {
        _repository = repository;
    }

    public Task<List<PaymentReportRow>> GetPaymentReportAsync(
        DateTime? fromDate,
        DateTime? toDate,
        int? customerId,
        PaymentMethod? method,
        bool includeVoidInvoicePayments = false,
        CancellationToken cancellationToken = default)
    {
        ValidateRange(fromDate, toDate);
        // Every filter, including whether payments on void invoices are included, passes through
        // unchanged.
        return _repository.GetPaymentRowsAsync(fromDate, toDate, customerId, method, includeVoidInvoicePayments, cancellationToken);
    }

    public Task<List<PaymentMethodSummaryRow>> GetPaymentMethodSummaryAsync(
        DateTime? fromDate,
        DateTime? toDate,
        CancellationToken cancellationToken = default)
    {
        ValidateRange(fromDate, toDate);
        return _repository.GetPaymentMethodSummaryAsync(fromDate, toDate, cancellationToken);
    }

    private static void ValidateRange(DateTime? fromDate, DateTime? toDate)
    {
        // Only the date parts are compared, so a From and To on the same day pass whatever their
        // times; if either bound is null the check is skipped and that side of the range stays
        // open.
        if (fromDate.HasValue && toDate.HasValue && fromDate.Value.Date > toDate.Value.Date)
        {
            throw new ValidationException("From Date cannot be later than To Date.");
        }
    }
}
