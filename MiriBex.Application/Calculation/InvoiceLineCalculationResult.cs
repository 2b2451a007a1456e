namespace MiriBex.Application.Calculation;

/// <summary>Calculated amounts for a single invoice line.</summary>
public record InvoiceLineCalculationResult(
    decimal DiscountAmount,
    decimal TaxAmount,
    decimal LineTotal);
