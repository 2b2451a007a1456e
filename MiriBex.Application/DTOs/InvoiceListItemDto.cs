/*
 * A slimmer invoice shape for lists: header, total, balance and both statuses. It has no lines, no
 * CustomerId, and no subtotal, discount, tax or paid amounts.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.DTOs;

public class InvoiceListItemDto
{
    public int Id { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public DateTime InvoiceDate { get; set; }
    public DateTime DueDate { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public decimal TotalAmount { get; set; }
    public decimal BalanceAmount { get; set; }
    public InvoiceStatus Status { get; set; }
    public InvoicePaymentStatus PaymentStatus { get; set; }
}
