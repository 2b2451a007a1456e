/*
 * Data access for customers. GetAllAsync takes an inactive flag and optional search text, and
 * GetByIdAsync may return null. AddAsync returns the stored customer, while UpdateAsync returns
 * nothing.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface ICustomerRepository
{
    Task<List<Customer>> GetAllAsync(
        bool includeInactive,
        string? searchText,
        CancellationToken cancellationToken = default);

    Task<Customer?> GetByIdAsync(int id, CancellationToken cancellationToken = default);

    Task<Customer> AddAsync(Customer customer, CancellationToken cancellationToken = default);

    Task UpdateAsync(Customer customer, CancellationToken cancellationToken = default);
}
