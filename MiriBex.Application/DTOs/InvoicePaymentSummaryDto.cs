/*
 * Carries one invoice's payment position (total, paid and outstanding amounts, statuses and its
 * payments) without any logic of its own.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.DTOs;

public class InvoicePaymentSummaryDto
{
    public int InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal OutstandingAmount { get; set; }
    public InvoicePaymentStatus PaymentStatus { get; set; }
    public InvoiceStatus InvoiceStatus { get; set; }
    public List<PaymentDto> Payments { get; set; } = new();
}
