/*
 * Validates product and service records and maps them between ProductDto and the Product entity,
 * leaving storage to the product repository. Create and update share ApplyDto for the editable
 * fields, while Code is set only when a product is created. Nothing is removed here; Activate and
 * Deactivate just flip IsActive and stamp UpdatedAt.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Services;

public class ProductService : IProductService
{
    private readonly IProductRepository _repository;

    public ProductService(IProductRepository repository)
    {
        _repository = repository;
    }

    public async Task<List<ProductDto>> GetAllAsync(
        bool includeInactive = false,
        string? searchText = null,
        CancellationToken cancellationToken = default)
    {
        var products = await _repository.GetAllAsync(includeInactive, searchText, cancellationToken);
        return products.Select(Map).ToList();
    }

    public async Task<ProductDto?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        var product = await _repository.GetByIdAsync(id, cancellationToken);
        // A missing id yields null here, whereas the update and activation paths throw a
        // ValidationException.
        return product is null ? null : Map(product);
    }

    public async Task<ProductDto> CreateAsync(ProductDto dto, CancellationToken cancellationToken = default)
    {
        Validate(dto);

        // Code is assigned only at creation and is absent from ApplyDto, so later updates keep the
        // original code.
        var entity = new Product { Code = dto.Code.Trim() };
        ApplyDto(entity, dto);

        // The result maps the entity the repository returns rather than the one built here.
        return Map(await _repository.AddAsync(entity, cancellationToken));
    }

    public async Task<ProductDto> UpdateAsync(ProductDto dto, CancellationToken cancellationToken = default)
    {
        // Validation runs before the lookup, so an invalid DTO is rejected even when its id does
        // not exist.
        Validate(dto);

        var entity = await _repository.GetByIdAsync(dto.Id, cancellationToken)
            ?? throw new ValidationException($"Product #{dto.Id} was not found.");

        ApplyDto(entity, dto);
        entity.UpdatedAt = DateTime.UtcNow;
        await _repository.UpdateAsync(entity, cancellationToken);

        return Map(entity);
    }

    public async Task DeactivateAsync(int id, CancellationToken cancellationToken = default)
    {
        var product = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new ValidationException($"Product #{id} was not found.");

        product.IsActive = false;
        product.UpdatedAt = DateTime.UtcNow;
        await _repository.UpdateAsync(product, cancellationToken);
    }

    public async Task ActivateAsync(int id, CancellationToken cancellationToken = default)
    {
        var product = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new ValidationException($"Product #{id} was not found.");

        product.IsActive = true;
        product.UpdatedAt = DateTime.UtcNow;
        await _repository.UpdateAsync(product, cancellationToken);
    }

    private static void ApplyDto(Product entity, ProductDto dto)
    {
        entity.Name = dto.Name.Trim();
        entity.Description = dto.Description.Trim();
        entity.ItemType = dto.ItemType;
        entity.Unit = dto.Unit.Trim();
        entity.SellingPrice = dto.SellingPrice;
        entity.TaxRate = dto.TaxRate;
        // IsActive is taken from the DTO, so an ordinary update can also activate or deactivate a
        // product.
        entity.IsActive = dto.IsActive;
    }

    private static void Validate(ProductDto dto)
    {
        // All failures are gathered and thrown together in one ValidationException, so a blank
        // name and a negative price are reported at once.
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(dto.Name))
        {
            errors.Add("Product/service name is required.");
        }

        // Zero is allowed for both price and tax rate; only negative values fail.
        if (dto.SellingPrice < 0)
        {
            errors.Add("Selling price cannot be negative.");
        }

        if (dto.TaxRate < 0)
        {
            errors.Add("Tax rate cannot be negative.");
        }

        if (errors.Count > 0)
        {
            throw new ValidationException(errors);
        }
    }

    private static ProductDto Map(Product entity) => new()
    {
        Id = entity.Id,
        Code = entity.Code,
        Name = entity.Name,
        Description = entity.Description,
        ItemType = entity.ItemType,
        Unit = entity.Unit,
        SellingPrice = entity.SellingPrice,
        TaxRate = entity.TaxRate,
        IsActive = entity.IsActive
    };
}
