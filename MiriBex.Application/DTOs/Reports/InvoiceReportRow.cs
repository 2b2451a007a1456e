/*
 * One invoice in an invoice report, with total, paid and outstanding amounts each stored
 * separately. PaymentStatus is a PaymentStatusView rather than the entity's InvoicePaymentStatus.
 */
using MiriBex.Application.DTOs;

namespace MiriBex.Application.DTOs.Reports;

public class InvoiceReportRow
{
    public int InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public DateTime InvoiceDate { get; set; }
    public DateTime DueDate { get; set; }
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal OutstandingAmount { get; set; }
    public PaymentStatusView PaymentStatus { get; set; }
}
