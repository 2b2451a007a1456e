/*
 * Declares the invoice operations offered over DTOs: filtered listing as lightweight list items,
 * lookup by id, create, update and void.
 */
using MiriBex.Application.DTOs;

namespace MiriBex.Application.Interfaces;

public interface IInvoiceService
{
    Task<List<InvoiceListItemDto>> GetAllAsync(DateTime? fromDate = null, DateTime? toDate = null, string? searchText = null, CancellationToken cancellationToken = default);
    Task<InvoiceDto?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Create and update both take an asDraft flag and return the resulting DTO.
    /// </summary>
    Task<InvoiceDto> CreateAsync(InvoiceDto dto, bool asDraft, CancellationToken cancellationToken = default);
    Task<InvoiceDto> UpdateAsync(InvoiceDto dto, bool asDraft, CancellationToken cancellationToken = default);
    Task VoidAsync(int id, CancellationToken cancellationToken = default);
}
