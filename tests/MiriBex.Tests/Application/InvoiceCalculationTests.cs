/*
 * Checks the invoice arithmetic of InvoiceCalculationService and the shown-status rule of
 * PaymentStatusCalculator with small worked amounts, sharing nothing but one calculator instance.
 * The expected values are exact decimals, so they pin down both the rounding to two places and the
 * order in which discount, tax and rounding are applied.
 */
using MiriBex.Application.Calculation;
using MiriBex.Application.Services;
using MiriBex.Application.DTOs;
using MiriBex.Domain.Entities;

namespace MiriBex.Tests.Application;

public class InvoiceCalculationTests
{
    private readonly InvoiceCalculationService _calc = new();

    [Fact]
    public void Line_applies_discount_before_tax_and_rounds_half_away_from_zero()
    {
        // 3 x 3.335 = 10.005 -> 10.01; 10% discount 1.00; tax 5% of 9.01 = 0.4505 -> 0.45
        var line = _calc.CalculateLine(new InvoiceLineInput(3m, 3.335m, 10m, 5m));

        Assert.Equal(1.00m, line.DiscountAmount);
        Assert.Equal(0.45m, line.TaxAmount);
        // The line total is the discounted net plus its tax: 9.01 + 0.45.
        Assert.Equal(9.46m, line.LineTotal);
    }

    [Fact]
    public void Totals_add_rounded_lines_and_derive_balance_and_status()
    {
        var lines = new[]
        {
            new InvoiceLineInput(2m, 50m, 0m, 18m),
            new InvoiceLineInput(1m, 0.125m, 0m, 0m),
        };

        // The second line's 1 x 0.125 rounds half away from zero to 0.13, so the subtotal is 100 +
        // 0.13. Tax is 18% of the first line only, and 20 paid leaves 118.13 - 20 = 98.13 owed.
        var totals = _calc.CalculateTotals(lines, 20m);

        Assert.Equal(100.13m, totals.Subtotal);
        Assert.Equal(18m, totals.TaxAmount);
        Assert.Equal(118.13m, totals.TotalAmount);
        Assert.Equal(98.13m, totals.BalanceAmount);
        Assert.Equal(InvoicePaymentStatus.PartiallyPaid, totals.PaymentStatus);
    }

    [Theory]
    [InlineData(100, 0, InvoicePaymentStatus.Unpaid)]
    [InlineData(100, 40, InvoicePaymentStatus.PartiallyPaid)]
    [InlineData(100, 100, InvoicePaymentStatus.Paid)]
    public void Stored_payment_status_follows_paid_amount(decimal total, decimal paid, InvoicePaymentStatus expected)
        => Assert.Equal(expected, _calc.DeterminePaymentStatus(total, paid));

    [Fact]
    public void Shown_payment_status_is_overdue_only_while_money_is_owed_past_the_due_date()
    {
        var due = new DateTime(2026, 3, 1);
        var later = new DateTime(2026, 3, 2);

        Assert.Equal(PaymentStatusView.Overdue, PaymentStatusCalculator.Determine(100m, 40m, due, later));
        Assert.Equal(PaymentStatusView.Paid, PaymentStatusCalculator.Determine(100m, 100m, due, later));
        // On the due date itself the invoice is not yet overdue. Only a later date with money
        // still owed gives Overdue.
        Assert.Equal(PaymentStatusView.PartiallyPaid, PaymentStatusCalculator.Determine(100m, 40m, due, due));
        Assert.Equal(PaymentStatusView.Unpaid, PaymentStatusCalculator.Determine(100m, 0m, due, due));
    }
}
