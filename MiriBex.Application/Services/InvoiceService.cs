/*
 * Creates, edits, voids and lists invoices by turning DTOs into Invoice entities and back. Create
 * and update share one sequence: validate the DTO, copy the header fields, rebuild items and
 * totals through the calculation service, set Draft or Issued, persist through the repository,
 * then reload by id before mapping back to a DTO. Editing is limited to invoices still in Draft,
 * and voiding only sets the status and timestamp. Validation runs before any repository call, so
 * bad input fails without a lookup.
 */
using MiriBex.Application.Calculation;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Services;

public class InvoiceService : IInvoiceService
{
    private readonly IInvoiceRepository _repository;
    private readonly IInvoiceCalculationService _calculationService;

    public InvoiceService(IInvoiceRepository repository, IInvoiceCalculationService calculationService)
    {
        _repository = repository;
        _calculationService = calculationService;
    }

    public async Task<List<InvoiceListItemDto>> GetAllAsync(
        DateTime? fromDate = null, DateTime? toDate = null, string? searchText = null,
        CancellationToken cancellationToken = default)
    {
        var entities = await _repository.GetAllAsync(fromDate, toDate, searchText, cancellationToken);
        return entities.Select(MapToListItem).ToList();
    }

    public async Task<InvoiceDto?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.GetByIdAsync(id, cancellationToken);
        return entity is null ? null : MapToDto(entity);
    }

    public async Task<InvoiceDto> CreateAsync(InvoiceDto dto, bool asDraft, CancellationToken cancellationToken = default)
    {
        Validate(dto);

        var invoice = new Invoice();
        ApplyHeader(invoice, dto);
        ApplyItemsAndTotals(invoice, dto);
        invoice.Status = asDraft ? InvoiceStatus.Draft : InvoiceStatus.Issued;

        var saved = await _repository.AddAsync(invoice, cancellationToken);
        // The returned DTO is mapped from what GetByIdAsync yields, including CustomerName from
        // the Customer reference, rather than from the object passed to AddAsync. If the lookup
        // returns null, the saved instance is mapped instead.
        var reloaded = await _repository.GetByIdAsync(saved.Id, cancellationToken) ?? saved;
        return MapToDto(reloaded);
    }

    public async Task<InvoiceDto> UpdateAsync(InvoiceDto dto, bool asDraft, CancellationToken cancellationToken = default)
    {
        Validate(dto);

        var invoice = await _repository.GetByIdAsync(dto.Id, cancellationToken)
            ?? throw new ValidationException($"Invoice #{dto.Id} was not found.");

        // The status check comes after the lookup and before any field is changed, so a rejected
        // edit leaves the loaded entity untouched and nothing is saved.
        if (invoice.Status != InvoiceStatus.Draft)
            throw new ValidationException("Only draft invoices can be edited. Void it and create a new invoice instead.");

        ApplyHeader(invoice, dto);
        ApplyItemsAndTotals(invoice, dto);
        invoice.Status = asDraft ? InvoiceStatus.Draft : InvoiceStatus.Issued;
        // UpdatedAt is set in UTC, while invoice and due dates are stored as date-only values by
        // ApplyHeader.
        invoice.UpdatedAt = DateTime.UtcNow;

        await _repository.UpdateAsync(invoice, cancellationToken);
        var reloaded = await _repository.GetByIdAsync(invoice.Id, cancellationToken) ?? invoice;
        return MapToDto(reloaded);
    }

    public async Task VoidAsync(int id, CancellationToken cancellationToken = default)
    {
        var invoice = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new ValidationException($"Invoice #{id} was not found.");

        // Voiding keeps the invoice and its items and changes only the status and UpdatedAt.
        invoice.Status = InvoiceStatus.Void;
        invoice.UpdatedAt = DateTime.UtcNow;
        await _repository.UpdateAsync(invoice, cancellationToken);
    }

    private static void ApplyHeader(Invoice entity, InvoiceDto dto)
    {
        entity.CustomerId = dto.CustomerId;
        // Dates are truncated to midnight, and null notes or terms become empty strings, so the
        // entity never stores a time of day or a null in these fields.
        entity.InvoiceDate = dto.InvoiceDate.Date;
        entity.DueDate = dto.DueDate.Date;
        entity.Notes = dto.Notes?.Trim() ?? string.Empty;
        entity.TermsAndConditions = dto.TermsAndConditions?.Trim() ?? string.Empty;
    }

    private void ApplyItemsAndTotals(Invoice entity, InvoiceDto dto)
    {
        var lineInputs = dto.Items.Select(i =>
            new InvoiceLineInput(i.Quantity, i.UnitPrice, i.DiscountPercent, i.TaxRate)).ToList();
        // Totals are computed once over all lines together with the entity's current PaidAmount,
        // so BalanceAmount and PaymentStatus reflect any amount already paid on an existing
        // invoice.
        var totals = _calculationService.CalculateTotals(lineInputs, entity.PaidAmount);

        // Replace the whole item collection.
        entity.InvoiceItems.Clear();
        // The old items are cleared first, so an update replaces the lines rather than appending
        // to them. Each line then goes through CalculateLine again to get its own discount, tax
        // and line total for storage.
        foreach (var itemDto in dto.Items)
        {
            var line = _calculationService.CalculateLine(
                new InvoiceLineInput(itemDto.Quantity, itemDto.UnitPrice, itemDto.DiscountPercent, itemDto.TaxRate));

            entity.InvoiceItems.Add(new InvoiceItem
            {
                ProductId = itemDto.ProductId,
                Description = itemDto.Description.Trim(),
                Quantity = itemDto.Quantity,
                Unit = itemDto.Unit.Trim(),
                UnitPrice = itemDto.UnitPrice,
                DiscountPercent = itemDto.DiscountPercent,
                DiscountAmount = line.DiscountAmount,
                TaxRate = itemDto.TaxRate,
                TaxAmount = line.TaxAmount,
                LineTotal = line.LineTotal
            });
        }

        // The header totals come from CalculateTotals, not from summing the stored line values
        // here.
        entity.Subtotal = totals.Subtotal;
        entity.DiscountAmount = totals.DiscountAmount;
        entity.TaxAmount = totals.TaxAmount;
        entity.TotalAmount = totals.TotalAmount;
        entity.BalanceAmount = totals.BalanceAmount;
        entity.PaymentStatus = totals.PaymentStatus;
    }

    private static void Validate(InvoiceDto dto)
    {
        // Errors are collected rather than thrown one at a time, so a single exception reports
        // every problem. For example, a line with quantity 0 and discount 150 adds two messages.
        var errors = new List<string>();
        if (dto.CustomerId <= 0)
            errors.Add("A customer is required.");
        // An empty item list adds this one message, and the loop below adds none.
        if (dto.Items.Count == 0)
            errors.Add("At least one invoice item is required.");

        foreach (var item in dto.Items)
        {
            if (string.IsNullOrWhiteSpace(item.Description))
                errors.Add("Line item description is required.");
            if (item.Quantity <= 0)
                errors.Add($"Quantity must be greater than zero for \"{item.Description}\".");
            if (item.UnitPrice < 0)
                errors.Add($"Price cannot be negative for \"{item.Description}\".");
            if (item.TaxRate < 0)
                errors.Add($"Tax rate cannot be negative for \"{item.Description}\".");
            if (item.DiscountPercent < 0)
                errors.Add($"Discount cannot be negative for \"{item.Description}\".");
            // A discount is accepted from 0 through 100 inclusive.
            if (item.DiscountPercent > 100)
                errors.Add($"Discount cannot exceed 100% for \"{item.Description}\".");
        }

        // A due date on the same day as the invoice date passes; only an earlier day is rejected.
        if (dto.DueDate.Date < dto.InvoiceDate.Date)
            errors.Add("Due date cannot be before the invoice date.");

        if (errors.Count > 0)
            throw new ValidationException(errors);
    }

    /// <summary>
    /// A missing Customer reference maps to an empty name instead of failing.
    /// </summary>
    private static InvoiceListItemDto MapToListItem(Invoice entity) => new()
    {
        Id = entity.Id,
        InvoiceNumber = entity.InvoiceNumber,
        InvoiceDate = entity.InvoiceDate,
        DueDate = entity.DueDate,
        CustomerName = entity.Customer?.Name ?? string.Empty,
        TotalAmount = entity.TotalAmount,
        BalanceAmount = entity.BalanceAmount,
        Status = entity.Status,
        PaymentStatus = entity.PaymentStatus
    };

    private static InvoiceDto MapToDto(Invoice entity) => new()
    {
        Id = entity.Id,
        InvoiceNumber = entity.InvoiceNumber,
        InvoiceDate = entity.InvoiceDate,
        DueDate = entity.DueDate,
        CustomerId = entity.CustomerId,
        CustomerName = entity.Customer?.Name ?? string.Empty,
        Subtotal = entity.Subtotal,
        DiscountAmount = entity.DiscountAmount,
        TaxAmount = entity.TaxAmount,
        TotalAmount = entity.TotalAmount,
        PaidAmount = entity.PaidAmount,
        BalanceAmount = entity.BalanceAmount,
        Status = entity.Status,
        PaymentStatus = entity.PaymentStatus,
        Notes = entity.Notes,
        TermsAndConditions = entity.TermsAndConditions,
        Items = entity.InvoiceItems.Select(i => new InvoiceItemDto
        {
            Id = i.Id,
            ProductId = i.ProductId,
            Description = i.Description,
            Quantity = i.Quantity,
            Unit = i.Unit,
            UnitPrice = i.UnitPrice,
            DiscountPercent = i.DiscountPercent,
            DiscountAmount = i.DiscountAmount,
            TaxRate = i.TaxRate,
            TaxAmount = i.TaxAmount,
            LineTotal = i.LineTotal
        }).ToList()
    };
}
