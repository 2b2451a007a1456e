/*
 * Declares product operations over ProductDto: listing, lookup, create, update, and separate
 * activate and deactivate calls keyed by id.
 */
using MiriBex.Application.DTOs;

namespace MiriBex.Application.Interfaces;

public interface IProductService
{
    /// <summary>
    /// includeInactive defaults to false and searchText to null, so a bare call passes those values
    /// through.
    /// </summary>
    Task<List<ProductDto>> GetAllAsync(bool includeInactive = false, string? searchText = null, CancellationToken cancellationToken = default);
    Task<ProductDto?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<ProductDto> CreateAsync(ProductDto dto, CancellationToken cancellationToken = default);
    Task<ProductDto> UpdateAsync(ProductDto dto, CancellationToken cancellationToken = default);
    Task DeactivateAsync(int id, CancellationToken cancellationToken = default);
    Task ActivateAsync(int id, CancellationToken cancellationToken = default);
}
