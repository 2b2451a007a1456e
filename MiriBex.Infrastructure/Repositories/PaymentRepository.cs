/*
 * Handles payment rows: untracked reads by invoice or Id, and a search by invoice number, date
 * range and method. Add, update and delete all route through SaveAsync. SaveAsync stores the
 * payment change and the invoice the caller has already recalculated in a single SaveChangesAsync
 * call. Amounts are never computed here; the caller supplies the invoice with its new totals.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;
using MiriBex.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Repositories;

/// <summary>Saves each payment change together with its invoice's new totals.</summary>
public class PaymentRepository : IPaymentRepository
{
    private readonly MiriBexDbContext _context;

    public PaymentRepository(MiriBexDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// No ordering is applied here.
    /// </summary>
    public Task<List<Payment>> GetByInvoiceIdAsync(int invoiceId, CancellationToken cancellationToken = default)
        => _context.Payments.AsNoTracking().Where(p => p.InvoiceId == invoiceId).ToListAsync(cancellationToken);

    public Task<Payment?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        => _context.Payments.AsNoTracking().FirstOrDefaultAsync(p => p.Id == id, cancellationToken);

    public async Task<List<Payment>> SearchAsync(string? invoiceNumberSearch, DateTime? fromDate, DateTime? toDate, PaymentMethod? method, CancellationToken cancellationToken = default)
    {
        var query = _context.Payments.AsNoTracking().Include(p => p.Invoice).AsQueryable();
        if (!string.IsNullOrWhiteSpace(invoiceNumberSearch))
        {
            // The text is trimmed and wrapped in % for a contains match, so "42" finds INV-0042;
            // payments without an invoice never match.
            var pattern = $"%{invoiceNumberSearch.Trim()}%";
            query = query.Where(p => p.Invoice != null && EF.Functions.Like(p.Invoice.InvoiceNumber, pattern));
        }

        if (fromDate.HasValue)
        {
            // Both date bounds use only the date part and are inclusive.
            query = query.Where(p => p.PaymentDate >= fromDate.Value.Date);
        }

        if (toDate.HasValue)
        {
            query = query.Where(p => p.PaymentDate <= toDate.Value.Date);
        }

        if (method.HasValue)
        {
            query = query.Where(p => p.PaymentMethod == method.Value);
        }

        // Latest payment date first, then the highest Id within the same date.
        return await query.OrderByDescending(p => p.PaymentDate).ThenByDescending(p => p.Id).ToListAsync(cancellationToken);
    }

    public async Task<Payment> AddAsync(Payment payment, Invoice invoiceWithUpdatedTotals, CancellationToken cancellationToken = default)
    {
        // Only adding sets the timestamps; UpdateAsync and DeleteAsync store whatever values the
        // caller's object holds.
        payment.CreatedAt = payment.UpdatedAt = DateTime.UtcNow;
        await SaveAsync(payment, EntityState.Added, invoiceWithUpdatedTotals, cancellationToken);
        // After the save, the payment carries its generated Id but is no longer tracked.
        return payment;
    }

    public Task UpdateAsync(Payment payment, Invoice invoiceWithUpdatedTotals, CancellationToken cancellationToken = default)
        => SaveAsync(payment, EntityState.Modified, invoiceWithUpdatedTotals, cancellationToken);

    /// <summary>
    /// The Deleted state removes the row by key without loading it first.
    /// </summary>
    public Task DeleteAsync(Payment payment, Invoice invoiceWithUpdatedTotals, CancellationToken cancellationToken = default)
        => SaveAsync(payment, EntityState.Deleted, invoiceWithUpdatedTotals, cancellationToken);

    private async Task SaveAsync(Payment payment, EntityState paymentState, Invoice invoice, CancellationToken cancellationToken)
    {
        // Entry() sets the state of these two rows only, not of the customer or items they reach.
        _context.Entry(payment).State = paymentState;
        // The invoice is always written as Modified, so every invoice column is overwritten from
        // the passed object, not only the totals.
        _context.Entry(invoice).State = EntityState.Modified;
        await _context.SaveChangesAsync(cancellationToken);
        // Clearing lets the same payment or invoice be passed in a later call without a tracking
        // conflict.
        _context.ChangeTracker.Clear();
    }
}
