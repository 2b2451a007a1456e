using MiriBex.Application.Calculation;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Services;

/// <summary>
/// Deterministic invoice arithmetic. All money is rounded to two decimal places using
/// <see cref="MidpointRounding.AwayFromZero"/> — the conventional "0.005 rounds to 0.01" rule for currency.
/// Rounding happens at each stage (line calculation → running totals) rather than once at the end, so
/// stored totals always match what was shown on each line item.
/// </summary>
public class InvoiceCalculationService : IInvoiceCalculationService
{
    private const int DecimalPlaces = 2;

    public InvoiceLineCalculationResult CalculateLine(InvoiceLineInput line)
    {
        var lineSubtotal = Round(line.Quantity * line.UnitPrice);

        var discountAmount = Round(lineSubtotal * line.DiscountPercent / 100m);
        var taxableAmount = lineSubtotal - discountAmount;
        if (taxableAmount < 0)
        {
            taxableAmount = 0m;
        }

        var taxAmount = Round(taxableAmount * (line.TaxRatePercent / 100m));
        var lineTotal = Round(taxableAmount + taxAmount);

        return new InvoiceLineCalculationResult(discountAmount, taxAmount, lineTotal);
    }

    public InvoiceTotalsResult CalculateTotals(IReadOnlyList<InvoiceLineInput> lines, decimal paidAmount)
    {
        decimal subtotal = 0m, discountAmount = 0m, taxAmount = 0m, totalAmount = 0m;

        foreach (var line in lines)
        {
            var lineSubtotal = Round(line.Quantity * line.UnitPrice);
            var calc = CalculateLine(line);

            subtotal += lineSubtotal;
            discountAmount += calc.DiscountAmount;
            taxAmount += calc.TaxAmount;
            totalAmount += calc.LineTotal;
        }

        var balanceAmount = totalAmount - paidAmount;
        var paymentStatus = DeterminePaymentStatus(totalAmount, paidAmount);

        return new InvoiceTotalsResult(subtotal, discountAmount, taxAmount, totalAmount, paidAmount, balanceAmount, paymentStatus);
    }

    public InvoicePaymentStatus DeterminePaymentStatus(decimal totalAmount, decimal paidAmount)
    {
        if (paidAmount <= 0)
        {
            return InvoicePaymentStatus.Unpaid;
        }
        return paidAmount >= totalAmount ? InvoicePaymentStatus.Paid : InvoicePaymentStatus.PartiallyPaid;
    }

    public decimal RoundMoney(decimal value) => Round(value);

    private static decimal Round(decimal value) => Math.Round(value, DecimalPlaces, MidpointRounding.AwayFromZero);
}
