/*
 * Customer operations on DTOs. Unlike the repository, GetAllAsync has defaults here, so calling it
 * with no arguments gives active customers with no search text.
 */
using MiriBex.Application.DTOs;

namespace MiriBex.Application.Interfaces;

public interface ICustomerService
{
    Task<List<CustomerDto>> GetAllAsync(
        bool includeInactive = false,
        string? searchText = null,
        CancellationToken cancellationToken = default);

    Task<CustomerDto?> GetByIdAsync(int id, CancellationToken cancellationToken = default);

    Task<CustomerDto> CreateAsync(CustomerDto dto, CancellationToken cancellationToken = default);

    Task<CustomerDto> UpdateAsync(CustomerDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Customers are switched off and on by id, and the interface offers no delete.
    /// </summary>
    Task DeactivateAsync(int id, CancellationToken cancellationToken = default);

    Task ActivateAsync(int id, CancellationToken cancellationToken = default);
}
