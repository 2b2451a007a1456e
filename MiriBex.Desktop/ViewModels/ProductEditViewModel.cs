/*
 * Backs a dialog that creates or edits one product. The constructor copies an existing ProductDto
 * into bindable fields, or keeps the defaults when given null. SaveAsync packs the fields back
 * into a new ProductDto and sends it to the product service. Whether the record is new depends
 * only on whether an Id was supplied. The owner learns the outcome through RequestClose, which is
 * raised with true after a successful save and with false on cancel; validation failures keep the
 * dialog open and show their messages in ErrorMessage.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Desktop.ViewModels;

public class ProductEditViewModel : ObservableObject
{
    private readonly IProductService _productService;
    /// <summary>
    /// Null for a new product and fixed for the dialog's lifetime, so IsNew cannot change after
    /// construction.
    /// </summary>
    private readonly int? _productId;
    /// <summary>
    /// Empty for a new product; the code cannot be edited here and is sent back unchanged on save.
    /// </summary>
    private readonly string _code;

    private string _name = string.Empty;
    private string _description = string.Empty;
    private ItemType _itemType;
    private string _unit = string.Empty;
    private decimal _sellingPrice;
    private decimal _taxRate;
    private bool _isActive = true;
    private string? _errorMessage;
    private bool _isSaving;

    public ProductEditViewModel(IProductService productService, ProductDto? existing)
    {
        _productService = productService;
        _productId = existing?.Id;
        _code = existing?.Code ?? string.Empty;

        if (existing is not null)
        {
            _name = existing.Name;
            _description = existing.Description;
            _itemType = existing.ItemType;
            _unit = existing.Unit;
            _sellingPrice = existing.SellingPrice;
            _taxRate = existing.TaxRate;
            _isActive = existing.IsActive;
        }

        // The predicate reads IsSaving, so the command refuses to start a second save while one is
        // still awaiting the service.
        SaveCommand = new RelayCommand(async () => await SaveAsync(), () => !IsSaving);
        CancelCommand = new RelayCommand(() => RequestClose?.Invoke(false));
    }

    public event Action<bool>? RequestClose;

    /// <summary>
    /// Enum.GetValues returns an array, which serves directly as the read-only list of choices for
    /// the item type.
    /// </summary>
    public IReadOnlyList<ItemType> ItemTypes { get; } = Enum.GetValues<ItemType>();
    public bool IsNew => _productId == null;
    public string Title => IsNew ? "Add Product / Service" : "Edit Product / Service";
    public string CodeDisplay => IsNew ? "(auto-generated)" : _code;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public ItemType ItemType
    {
        get => _itemType;
        set => SetProperty(ref _itemType, value);
    }

    public string Unit
    {
        get => _unit;
        set => SetProperty(ref _unit, value);
    }

    public decimal SellingPrice
    {
        get => _sellingPrice;
        set => SetProperty(ref _sellingPrice, value);
    }

    public decimal TaxRate
    {
        get => _taxRate;
        set => SetProperty(ref _taxRate, value);
    }

    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    public bool IsSaving
    {
        get => _isSaving;
        private set => SetProperty(ref _isSaving, value);
    }

    public RelayCommand SaveCommand { get; }
    public RelayCommand CancelCommand { get; }

    private async Task SaveAsync()
    {
        ErrorMessage = null;
        IsSaving = true;
        try
        {
            // A new product is sent with Id 0, because the nullable id falls back to zero.
            var dto = new ProductDto
            {
                Id = _productId ?? 0,
                Code = _code,
                Name = Name,
                Description = Description,
                ItemType = ItemType,
                Unit = Unit,
                SellingPrice = SellingPrice,
                TaxRate = TaxRate,
                IsActive = IsActive
            };

            // The branch follows the constructor argument, not the DTO: a dialog opened with an
            // existing product of Id 7 always calls UpdateAsync with Id 7.
            if (IsNew)
                await _productService.CreateAsync(dto);
            else
                await _productService.UpdateAsync(dto);

            // Reached only when the service call did not throw; true tells the owner that a save
            // completed.
            RequestClose?.Invoke(true);
        }
        catch (ValidationException ex)
        {
            // Only ValidationException is caught. Its errors are joined with single spaces, so
            // "Name is required." and "Unit is required." become one line, and any other exception
            // propagates out of SaveAsync.
            ErrorMessage = string.Join(" ", ex.Errors);
        }
        finally
        {
            // Cleared in finally so the dialog can be saved again after a success, a validation
            // failure or any other exception.
            IsSaving = false;
        }
    }
}
