/*
 * Reads and writes customer rows through the shared MiriBexDbContext. Reads are untracked, and
 * both writes clear the change tracker when they finish. Listing can drop inactive customers and
 * match a text against five columns, sorted by name. Adding sets both timestamps and fills an
 * empty code from the generated Id.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;
using MiriBex.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Repositories;

public class CustomerRepository : ICustomerRepository
{
    private readonly MiriBexDbContext _context;

    public CustomerRepository(MiriBexDbContext context)
    {
        _context = context;
    }

    public async Task<List<Customer>> GetAllAsync(bool includeInactive, string? searchText, CancellationToken cancellationToken = default)
    {
        // AsNoTracking returns detached customers, so a caller can later pass one to UpdateAsync,
        // which attaches it itself.
        var query = _context.Customers.AsNoTracking();
        if (!includeInactive)
        {
            query = query.Where(c => c.IsActive);
        }

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            // The text is trimmed and wrapped in % wildcards for a contains match, e.g. "  acme "
            // becomes "%acme%".
            var pattern = $"%{searchText.Trim()}%";
            // A customer matches when any one of the five columns contains the text.
            query = query.Where(c => EF.Functions.Like(c.Name, pattern) || EF.Functions.Like(c.CompanyName, pattern)
                || EF.Functions.Like(c.CustomerCode, pattern) || EF.Functions.Like(c.Phone, pattern)
                || EF.Functions.Like(c.Email, pattern));
        }

        return await query.OrderBy(c => c.Name).ToListAsync(cancellationToken);
    }

    public Task<Customer?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        => _context.Customers.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

    /// <summary>Saves a new customer; one without a code gets CUST-0001 style from its id.</summary>
    public async Task<Customer> AddAsync(Customer customer, CancellationToken cancellationToken = default)
    {
        // Both timestamps get the same UTC instant on creation.
        customer.CreatedAt = customer.UpdatedAt = DateTime.UtcNow;
        _context.Customers.Add(customer);
        await _context.SaveChangesAsync(cancellationToken);
        // The code is checked after the first save because the generated Id exists only then; Id 7
        // gives CUST-0007, and Id 12345 gives CUST-12345, since D4 only pads to four digits.
        if (string.IsNullOrWhiteSpace(customer.CustomerCode))
        {
            customer.CustomerCode = $"CUST-{customer.Id:D4}";
            await _context.SaveChangesAsync(cancellationToken);
        }

        // Detaching the saved customer lets a later UpdateAsync attach another instance with the
        // same Id without a tracking conflict.
        _context.ChangeTracker.Clear();
        return customer;
    }

    public async Task UpdateAsync(Customer customer, CancellationToken cancellationToken = default)
    {
        // Modified state writes every mapped column from the passed object without reading the row
        // first, so the caller must hand in a fully filled customer.
        _context.Entry(customer).State = EntityState.Modified;
        await _context.SaveChangesAsync(cancellationToken);
        _context.ChangeTracker.Clear();
    }
}
