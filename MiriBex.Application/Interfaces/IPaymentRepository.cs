/*
 * Declares payment storage with lookup by invoice or by id, filtered search, and insert, update
 * and delete operations.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface IPaymentRepository
{
    Task<List<Payment>> GetByInvoiceIdAsync(int invoiceId, CancellationToken cancellationToken = default);
    Task<Payment?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<List<Payment>> SearchAsync(
        string? invoiceNumberSearch,
        DateTime? fromDate,
        DateTime? toDate,
        PaymentMethod? method,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Each write also receives an Invoice argument, invoiceWithUpdatedTotals, so the caller must
    /// supply the invoice alongside the payment.
    /// </summary>
    Task<Payment> AddAsync(Payment payment, Invoice invoiceWithUpdatedTotals, CancellationToken cancellationToken = default);
    Task UpdateAsync(Payment payment, Invoice invoiceWithUpdatedTotals, CancellationToken cancellationToken = default);
    Task DeleteAsync(Payment payment, Invoice invoiceWithUpdatedTotals, CancellationToken cancellationToken = default);
}
