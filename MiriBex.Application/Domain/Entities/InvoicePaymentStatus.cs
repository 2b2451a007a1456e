/*
 * Three payment states; Unpaid comes first, so it is the default value.
 */
namespace MiriBex.Domain.Entities;

public enum InvoicePaymentStatus
{
    Unpaid,
    PartiallyPaid,
    Paid,
}
