/*
 * Declares payment operations on invoices: a summary, adding a payment to an invoice, updating and
 * deleting, filtered search, and per-invoice paid amount, outstanding amount, status and payment
 * list.
 */
using MiriBex.Application.DTOs;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface IPaymentService
{
    Task<InvoicePaymentSummaryDto> GetSummaryAsync(int invoiceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// AddAsync takes the invoice id separately from the PaymentDto, while UpdateAsync takes only
    /// the DTO and DeleteAsync only a payment id.
    /// </summary>
    Task<PaymentDto> AddAsync(int invoiceId, PaymentDto payment, CancellationToken cancellationToken = default);
    Task<PaymentDto> UpdateAsync(PaymentDto payment, CancellationToken cancellationToken = default);
    Task DeleteAsync(int paymentId, CancellationToken cancellationToken = default);
    Task<List<PaymentDto>> SearchAsync(
        string? invoiceNumberSearch = null,
        DateTime? fromDate = null,
        DateTime? toDate = null,
        PaymentMethod? method = null,
        CancellationToken cancellationToken = default);
    Task<decimal> GetPaidAmountAsync(int invoiceId, CancellationToken cancellationToken = default);
    Task<decimal> GetOutstandingAmountAsync(int invoiceId, CancellationToken cancellationToken = default);
    Task<PaymentStatusView> GetPaymentStatusAsync(int invoiceId, CancellationToken cancellationToken = default);
    Task<List<PaymentDto>> GetPaymentsAsync(int invoiceId, CancellationToken cancellationToken = default);
}
