/*
 * Declares invoice persistence: a filtered list, lookup by id, insert, update and listing by
 * customer, each with an optional cancellation token.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface IInvoiceRepository
{
    /// <summary>
    /// Both dates and the search text are nullable, so callers can pass null for any filter.
    /// </summary>
    Task<List<Invoice>> GetAllAsync(DateTime? fromDate, DateTime? toDate, string? searchText, CancellationToken cancellationToken = default);
    Task<Invoice?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<Invoice> AddAsync(Invoice invoice, CancellationToken cancellationToken = default);
    Task UpdateAsync(Invoice invoice, CancellationToken cancellationToken = default);
    Task<List<Invoice>> GetByCustomerIdAsync(int customerId, CancellationToken cancellationToken = default);
}
