/*
 * Stores invoices and their line items through the shared MiriBexDbContext. Reads are untracked
 * and include the customer, plus the items for a single invoice. Adding takes its number from the
 * first CompanySettings row inside a transaction. Updating deletes the items no longer present and
 * then writes the header and the remaining items in one transaction. Both writes clear the change
 * tracker afterwards, so entities passed in later can be attached again.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;
using MiriBex.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Repositories;

public class InvoiceRepository : IInvoiceRepository
{
    private readonly MiriBexDbContext _context;

    public InvoiceRepository(MiriBexDbContext context)
    {
        _context = context;
    }

    public async Task<List<Invoice>> GetAllAsync(DateTime? fromDate, DateTime? toDate, string? searchText, CancellationToken cancellationToken = default)
    {
        // AsQueryable turns the Include result back into a plain IQueryable, so the filtered
        // queries below can be assigned to the same variable.
        var query = _context.Invoices.AsNoTracking().Include(i => i.Customer).AsQueryable();
        if (fromDate.HasValue)
        {
            query = query.Where(i => i.InvoiceDate >= fromDate.Value.Date);
        }

        if (toDate.HasValue)
        {
            query = query.Where(i => i.InvoiceDate <= toDate.Value.Date);
        }

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var pattern = $"%{searchText.Trim()}%";
            // Matches on the invoice number or the customer name; the null test lets invoices
            // without a customer still match by number.
            query = query.Where(i => EF.Functions.Like(i.InvoiceNumber, pattern)
                || (i.Customer != null && EF.Functions.Like(i.Customer.Name, pattern)));
        }

        // Newest invoice date first; within one date the highest Id comes first, which keeps the
        // order stable.
        return await query.OrderByDescending(i => i.InvoiceDate).ThenByDescending(i => i.Id).ToListAsync(cancellationToken);
    }

    public Task<Invoice?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        => _context.Invoices.AsNoTracking()
            .Include(i => i.Customer)
            .Include(i => i.InvoiceItems.OrderBy(ii => ii.Id))
            .FirstOrDefaultAsync(i => i.Id == id, cancellationToken);

    /// <summary>
    /// Returns the customer's invoices without customer or items, in no set order.
    /// </summary>
    public Task<List<Invoice>> GetByCustomerIdAsync(int customerId, CancellationToken cancellationToken = default)
        => _context.Invoices.AsNoTracking().Where(i => i.CustomerId == customerId).ToListAsync(cancellationToken);

    /// <summary>
    /// Saves a new invoice under the next number of the company settings (prefix + 4 digits, e.g.
    /// INV-0042) and advances that counter in the same transaction, so no number is used twice.
    /// </summary>
    public async Task<Invoice> AddAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        await using var transaction = await _context.Database.BeginTransactionAsync(cancellationToken);
        // The settings row with the lowest Id holds the counter; FirstAsync throws when no
        // settings row exists, so no invoice can be added before one does.
        var settings = await _context.CompanySettings.OrderBy(c => c.Id).FirstAsync(cancellationToken);
        // Prefix INV- and counter 42 give INV-0042; counters above 9999 simply get more digits.
        invoice.InvoiceNumber = $"{settings.InvoicePrefix}{settings.NextInvoiceNumber:D4}";
        // The settings entity is tracked here, so the same SaveChangesAsync stores the incremented
        // counter along with the new invoice.
        settings.NextInvoiceNumber++;
        invoice.CreatedAt = invoice.UpdatedAt = DateTime.UtcNow;
        _context.Invoices.Add(invoice);
        await _context.SaveChangesAsync(cancellationToken);
        // If saving fails, commit is never reached, and disposing the transaction rolls it back,
        // leaving the counter unchanged.
        await transaction.CommitAsync(cancellationToken);
        _context.ChangeTracker.Clear();
        return invoice;
    }

    /// <summary>Saves the invoice header and replaces its items with the ones it now holds.</summary>
    public async Task UpdateAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        // Items with Id 0 are new; any other Id is an existing row to keep. The ids are collected
        // before anything is deleted.
        var keptItemIds = invoice.InvoiceItems.Where(ii => ii.Id != 0).Select(ii => ii.Id).ToList();
        await using var transaction = await _context.Database.BeginTransactionAsync(cancellationToken);
        // ExecuteDeleteAsync runs directly in the database, outside the change tracker, and
        // removes this invoice's items that are not in the list. With no kept ids, every existing
        // item of the invoice is deleted.
        await _context.InvoiceItems
            .Where(ii => ii.InvoiceId == invoice.Id && !keptItemIds.Contains(ii.Id))
            .ExecuteDeleteAsync(cancellationToken);

        _context.Entry(invoice).State = EntityState.Modified;
        foreach (var item in invoice.InvoiceItems)
        {
            item.InvoiceId = invoice.Id;
            // Id 0 marks an item to insert, and every other item is overwritten in full. Setting
            // InvoiceId first ties new items to this invoice.
            _context.Entry(item).State = item.Id == 0 ? EntityState.Added : EntityState.Modified;
        }

        await _context.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        _context.ChangeTracker.Clear();
    }
}
