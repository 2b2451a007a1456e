/*
 * One payment in a payment report, carrying its invoice number and customer alongside amount,
 * method and reference. BelongsToVoidInvoice flags a payment whose invoice is void.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.DTOs.Reports;

public class PaymentReportRow
{
    public int PaymentId { get; set; }
    public DateTime PaymentDate { get; set; }
    public int InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public PaymentMethod PaymentMethod { get; set; }
    public string Reference { get; set; } = string.Empty;
    public bool BelongsToVoidInvoice { get; set; }
}
