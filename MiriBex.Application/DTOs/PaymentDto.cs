/*
 * Carries one payment against an invoice, pairing InvoiceId with its InvoiceNumber. It keeps
 * CreatedAt but, unlike the Payment entity, not UpdatedAt.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.DTOs;

public class PaymentDto
{
    public int Id { get; set; }
    public int InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public DateTime PaymentDate { get; set; }
    public decimal Amount { get; set; }
    public PaymentMethod PaymentMethod { get; set; }
    public string Reference { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}
