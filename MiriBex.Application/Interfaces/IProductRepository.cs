/*
 * Declares product storage: listing with an includeInactive switch and optional search text,
 * lookup by id that may return null, insert and update.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface IProductRepository
{
    Task<List<Product>> GetAllAsync(bool includeInactive, string? searchText, CancellationToken cancellationToken = default);
    Task<Product?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<Product> AddAsync(Product product, CancellationToken cancellationToken = default);
    Task UpdateAsync(Product product, CancellationToken cancellationToken = default);
}
