/*
 * Carries a full invoice with its lines in Items, a list that starts empty rather than null.
 * Unlike the entity, it has a flat CustomerName instead of a Customer reference and no timestamps.
 * Every amount is stored, not recomputed here.
 */
using MiriBex.Domain.Entities;

namespace MiriBex.Application.DTOs;

public class InvoiceDto
{
    public int Id { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public DateTime InvoiceDate { get; set; }
    public DateTime DueDate { get; set; }
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public decimal Subtotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal BalanceAmount { get; set; }
    public InvoiceStatus Status { get; set; }
    public InvoicePaymentStatus PaymentStatus { get; set; }
    public string Notes { get; set; } = string.Empty;
    public string TermsAndConditions { get; set; } = string.Empty;
    public List<InvoiceItemDto> Items { get; set; } = new();
}
