/*
 * Invoice arithmetic. CalculateLine gives discount, tax and total for one line, and
 * CalculateTotals sums lines against a paid amount. Status and rounding are also offered as
 * separate calls.
 */
using MiriBex.Application.Calculation;
using MiriBex.Domain.Entities;

namespace MiriBex.Application.Interfaces;

public interface IInvoiceCalculationService
{
    InvoiceLineCalculationResult CalculateLine(InvoiceLineInput line);

    InvoiceTotalsResult CalculateTotals(IReadOnlyList<InvoiceLineInput> lines, decimal paidAmount);

    InvoicePaymentStatus DeterminePaymentStatus(decimal totalAmount, decimal paidAmount);

    decimal RoundMoney(decimal value);
}
