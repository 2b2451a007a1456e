/*
 * Holds the summed amount and payment count for one payment method.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.DTOs.Reports;

public class PaymentMethodSummaryRow
{
    public PaymentMethod PaymentMethod { get; set; }
    public decimal Amount { get; set; }
    public int PaymentCount { get; set; }
}
