namespace MiriBex.Application.Calculation;

/// <summary>Input values used to compute a single invoice line.</summary>
public record InvoiceLineInput(
    decimal Quantity,
    decimal UnitPrice,
    decimal DiscountPercent,
    decimal TaxRatePercent);
