/*
 * Derives a payment status from amounts and a due date relative to a supplied as-of date; Paid
 * outranks Overdue, which outranks PartiallyPaid or Unpaid.
 */
using MiriBex.Application.DTOs;

namespace MiriBex.Application.Services;

public static class PaymentStatusCalculator
{
    public static PaymentStatusView Determine(
        decimal totalAmount,
        decimal paidAmount,
        DateTime dueDate,
        DateTime asOfDate)
    {
        var outstanding = totalAmount - paidAmount;

        if (outstanding <= 0m)
        {
            return PaymentStatusView.Paid;
        }

        // Strictly earlier only: a due date equal to the as-of date is not yet overdue.
        if (dueDate.Date < asOfDate.Date)
        {
            return PaymentStatusView.Overdue;
        }

        return paidAmount > 0m ? PaymentStatusView.PartiallyPaid : PaymentStatusView.Unpaid;
    }
}
