/*
 * Lists, reads, creates and edits customers, and switches their active flag, through the
 * repository, mapping entities to CustomerDto on the way out. CreateAsync and UpdateAsync validate
 * first, then share ApplyDto for the editable fields. CustomerCode is set only when a customer is
 * created. UpdateAsync, DeactivateAsync and ActivateAsync load the customer by id, throw
 * ValidationException if it is missing, and stamp UpdatedAt before saving.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Services;

/// <summary>
/// Orchestrates customer use cases: search/list, create, edit, and soft-delete (deactivate).
/// Domain entities never leak past this layer; callers only ever see <see cref="CustomerDto"/>.
/// </summary>
public class CustomerService : ICustomerService
{
    private readonly ICustomerRepository _repository;

    public CustomerService(ICustomerRepository repository)
    {
        _repository = repository;
    }

    public async Task<List<CustomerDto>> GetAllAsync(bool includeInactive = false, string? searchText = null, CancellationToken cancellationToken = default)
    {
        // Filtering by active state and search text is left to the repository; this method only
        // maps.
        var customers = await _repository.GetAllAsync(includeInactive, searchText, cancellationToken);
        return customers.Select(Map).ToList();
    }

    public async Task<CustomerDto?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        var customer = await _repository.GetByIdAsync(id, cancellationToken);
        return customer is null ? null : Map(customer);
    }

    public async Task<CustomerDto> CreateAsync(CustomerDto dto, CancellationToken cancellationToken = default)
    {
        Validate(dto);

        // CustomerCode is set only here, and ApplyDto never touches it, so an update cannot change
        // a customer's code.
        var entity = new Customer { CustomerCode = dto.CustomerCode.Trim() };
        ApplyDto(entity, dto);

        // The DTO comes from the entity the repository returns after adding.
        var saved = await _repository.AddAsync(entity, cancellationToken);
        return Map(saved);
    }

    public async Task<CustomerDto> UpdateAsync(CustomerDto dto, CancellationToken cancellationToken = default)
    {
        Validate(dto);

        // A missing id raises a ValidationException rather than returning null.
        var existing = await _repository.GetByIdAsync(dto.Id, cancellationToken)
            ?? throw new ValidationException($"Customer #{dto.Id} was not found.");

        ApplyDto(existing, dto);
        existing.UpdatedAt = DateTime.UtcNow;

        await _repository.UpdateAsync(existing, cancellationToken);
        // Mapped from the locally modified entity after the repository update completes.
        return Map(existing);
    }

    public async Task DeactivateAsync(int id, CancellationToken cancellationToken = default)
    {
        var customer = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new ValidationException($"Customer #{id} was not found.");

        // Customers are deactivated in place, not removed, so the record and its id remain.
        customer.IsActive = false;
        customer.UpdatedAt = DateTime.UtcNow;
        await _repository.UpdateAsync(customer, cancellationToken);
    }

    public async Task ActivateAsync(int id, CancellationToken cancellationToken = default)
    {
        var customer = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new ValidationException($"Customer #{id} was not found.");

        // The counterpart of DeactivateAsync: same lookup and error, with the flag set back to
        // true.
        customer.IsActive = true;
        customer.UpdatedAt = DateTime.UtcNow;
        await _repository.UpdateAsync(customer, cancellationToken);
    }

    /// <summary>
    /// Overwrites every editable field with its trimmed value, so a blank DTO field clears the
    /// stored one.
    /// </summary>
    private static void ApplyDto(Customer entity, CustomerDto dto)
    {
        entity.Name = dto.Name.Trim();
        entity.CompanyName = dto.CompanyName.Trim();
        entity.Phone = dto.Phone.Trim();
        entity.Email = dto.Email.Trim();
        entity.AddressLine1 = dto.AddressLine1.Trim();
        entity.AddressLine2 = dto.AddressLine2.Trim();
        entity.City = dto.City.Trim();
        entity.State = dto.State.Trim();
        entity.PostalCode = dto.PostalCode.Trim();
        entity.Country = dto.Country.Trim();
        entity.TaxNumber = dto.TaxNumber.Trim();
        entity.Notes = dto.Notes.Trim();
        // IsActive comes from the DTO, so an ordinary update can also activate or deactivate a
        // customer.
        entity.IsActive = dto.IsActive;
    }

    /// <summary>Throws <see cref="ValidationException"/> with all problems found, if any.</summary>
    private static void Validate(CustomerDto dto)
    {
        var errors = new List<string>();

        // Name is the only required field.
        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            errors.Add("Customer name is required.");
        }

        // Light sanity-check only.
        if (!string.IsNullOrWhiteSpace(dto.Email) && !dto.Email.Contains('@'))
        {
            errors.Add("Email address looks invalid.");
        }

        if (errors.Count > 0)
        {
            throw new ValidationException(errors);
        }
    }

    /// <summary>
    /// UpdatedAt is not exposed on the DTO.
    /// </summary>
    private static CustomerDto Map(Customer entity) => new()
    {
        Id = entity.Id,
        CustomerCode = entity.CustomerCode,
        Name = entity.Name,
        CompanyName = entity.CompanyName,
        Phone = entity.Phone,
        Email = entity.Email,
        AddressLine1 = entity.AddressLine1,
        AddressLine2 = entity.AddressLine2,
        City = entity.City,
        State = entity.State,
        PostalCode = entity.PostalCode,
        Country = entity.Country,
        TaxNumber = entity.TaxNumber,
        Notes = entity.Notes,
        IsActive = entity.IsActive
    };
}
