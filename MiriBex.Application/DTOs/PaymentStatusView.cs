/*
 * Lists the payment states a view can show, Overdue included.
 */
namespace MiriBex.Application.DTOs;

public enum PaymentStatusView
{
    Unpaid,
    PartiallyPaid,
    Paid,
    Overdue,
}
