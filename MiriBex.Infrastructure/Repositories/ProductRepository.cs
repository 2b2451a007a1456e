/*
 * Keeps product rows in the shared MiriBexDbContext the same way customers are kept. Lists are
 * untracked, can drop inactive products, match a text against name, code or description, and are
 * sorted by name. Adding stamps the times and gives a product without a code one built from its
 * Id. Both writes end by clearing the change tracker.
 */
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;
using MiriBex.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;

namespace MiriBex.Infrastructure.Repositories;

public class ProductRepository : IProductRepository
{
    private readonly MiriBexDbContext _context;

    public ProductRepository(MiriBexDbContext context)
    {
        _context = context;
    }

    public async Task<List<Product>> GetAllAsync(bool includeInactive, string? searchText, CancellationToken cancellationToken = default)
    {
        // Products come back detached, so UpdateAsync can attach the same object later.
        var query = _context.Products.AsNoTracking();
        if (!includeInactive)
        {
            query = query.Where(c => c.IsActive);
        }

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            // Trimmed and wrapped for a contains match, e.g. " bolt" becomes "%bolt%".
            var pattern = $"%{searchText.Trim()}%";
            query = query.Where(c => EF.Functions.Like(c.Name, pattern) || EF.Functions.Like(c.Code, pattern)
                || EF.Functions.Like(c.Description, pattern));
        }

        return await query.OrderBy(c => c.Name).ToListAsync(cancellationToken);
    }

    public Task<Product?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
        => _context.Products.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

    /// <summary>Saves a new product; one without a code gets PROD-0001 style from its id.</summary>
    public async Task<Product> AddAsync(Product product, CancellationToken cancellationToken = default)
    {
        product.CreatedAt = product.UpdatedAt = DateTime.UtcNow;
        _context.Products.Add(product);
        // The Id is generated by this first save; the product stays tracked, so the code set below
        // is written by a second save.
        await _context.SaveChangesAsync(cancellationToken);
        if (string.IsNullOrWhiteSpace(product.Code))
        {
            // Id 42 gives PROD-0042; ids above 9999 are not cut, only padded below four digits.
            product.Code = $"PROD-{product.Id:D4}";
            await _context.SaveChangesAsync(cancellationToken);
        }

        // Detaching avoids a conflict when UpdateAsync later attaches another instance with the
        // same Id.
        _context.ChangeTracker.Clear();
        return product;
    }

    public async Task UpdateAsync(Product product, CancellationToken cancellationToken = default)
    {
        // Every mapped column is overwritten from the passed product; nothing is read back first.
        _context.Entry(product).State = EntityState.Modified;
        await _context.SaveChangesAsync(cancellationToken);
        _context.ChangeTracker.Clear();
    }
}
