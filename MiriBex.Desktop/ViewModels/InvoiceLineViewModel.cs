/*
 * Holds one editable invoice line for data binding and keeps its discount, tax and line total in
 * step with its inputs. Setting Quantity, UnitPrice, DiscountPercent or TaxRate to a new value
 * calls Recalculate. Recalculate passes those four values to the injected calculation service and
 * writes the three results back through private setters that raise change notifications.
 * ApplyProduct fills the line from a product, and ToDto and FromDto convert to and from the item
 * DTO. FromDto writes the fields directly, so totals loaded from a DTO are kept rather than
 * recomputed.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;

namespace MiriBex.Desktop.ViewModels;

public class InvoiceLineViewModel : ObservableObject
{
    private readonly IInvoiceCalculationService _calculationService;

    private int? _productId;
    private string _description = string.Empty;
    /// <summary>
    /// A new line starts with a quantity of 1, so a line filled by ApplyProduct counts one unit
    /// until the quantity is changed.
    /// </summary>
    private decimal _quantity = 1;
    private string _unit = string.Empty;
    private decimal _unitPrice;
    private decimal _discountPercent;
    private decimal _taxRate;
    private decimal _discountAmount;
    private decimal _taxAmount;
    private decimal _lineTotal;

    public InvoiceLineViewModel(IInvoiceCalculationService calculationService)
    {
        _calculationService = calculationService;
    }

    public int Id { get; set; }

    public int? ProductId
    {
        get => _productId;
        set => SetProperty(ref _productId, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public decimal Quantity
    {
        get => _quantity;
        set
        {
            // Recalculate runs only when SetProperty reports a real change; assigning the same
            // value leaves the derived amounts untouched.
            if (SetProperty(ref _quantity, value))
            {
                Recalculate();
            }
        }
    }

    public string Unit
    {
        get => _unit;
        set => SetProperty(ref _unit, value);
    }

    public decimal UnitPrice
    {
        get => _unitPrice;
        set
        {
            if (SetProperty(ref _unitPrice, value))
            {
                Recalculate();
            }
        }
    }

    public decimal DiscountPercent
    {
        get => _discountPercent;
        set
        {
            if (SetProperty(ref _discountPercent, value))
            {
                Recalculate();
            }
        }
    }

    public decimal TaxRate
    {
        get => _taxRate;
        set
        {
            if (SetProperty(ref _taxRate, value))
            {
                Recalculate();
            }
        }
    }

    /// <summary>
    /// DiscountAmount, TaxAmount and LineTotal are outputs only: they change through Recalculate or
    /// FromDto, never from the view.
    /// </summary>
    public decimal DiscountAmount
    {
        get => _discountAmount;
        private set => SetProperty(ref _discountAmount, value);
    }

    public decimal TaxAmount
    {
        get => _taxAmount;
        private set => SetProperty(ref _taxAmount, value);
    }

    public decimal LineTotal
    {
        get => _lineTotal;
        private set => SetProperty(ref _lineTotal, value);
    }

    /// <summary>
    /// Populates this line from a product selection, pulling in the product's
    /// description, unit, and default selling price / tax rate, then recalculating.
    /// </summary>
    public void ApplyProduct(ProductDto product)
    {
        ProductId = product.Id;
        Description = product.Name;
        Unit = product.Unit;
        UnitPrice = product.SellingPrice;
        TaxRate = product.TaxRate;
        // Called explicitly because the setters above skip Recalculate when a value is unchanged;
        // a line loaded by FromDto with the same price and tax rate would otherwise keep its
        // stored totals.
        Recalculate();
    }

    public InvoiceItemDto ToDto() => new()
    {
        Id = Id,
        ProductId = ProductId,
        Description = Description,
        Quantity = Quantity,
        Unit = Unit,
        UnitPrice = UnitPrice,
        DiscountPercent = DiscountPercent,
        DiscountAmount = DiscountAmount,
        TaxRate = TaxRate,
        TaxAmount = TaxAmount,
        LineTotal = LineTotal
    };

    /// <summary>
    /// The object initializer assigns backing fields, which is allowed because this static method
    /// is inside the class, so no setter runs. No change notification is raised and Recalculate is
    /// not called, leaving DiscountAmount, TaxAmount and LineTotal exactly as stored in the DTO
    /// until an input changes.
    /// </summary>
    public static InvoiceLineViewModel FromDto(InvoiceItemDto dto, IInvoiceCalculationService calculationService) => new(calculationService)
    {
        Id = dto.Id,
        _productId = dto.ProductId,
        _description = dto.Description,
        _quantity = dto.Quantity,
        _unit = dto.Unit,
        _unitPrice = dto.UnitPrice,
        _discountPercent = dto.DiscountPercent,
        _taxRate = dto.TaxRate,
        _discountAmount = dto.DiscountAmount,
        _taxAmount = dto.TaxAmount,
        _lineTotal = dto.LineTotal
    };

    private void Recalculate()
    {
        // Discount, tax and total come wholly from the service; this class does no arithmetic or
        // rounding of its own.
        var result = _calculationService.CalculateLine(
            new MiriBex.Application.Calculation.InvoiceLineInput(Quantity, UnitPrice, DiscountPercent, TaxRate));

        // Each assignment raises its notification only if the value differs, so the view updates
        // just the amounts that moved.
        DiscountAmount = result.DiscountAmount;
        TaxAmount = result.TaxAmount;
        LineTotal = result.LineTotal;
    }
}
