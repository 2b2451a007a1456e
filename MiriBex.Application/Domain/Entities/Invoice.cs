/*
 * An invoice header that owns its lines through InvoiceItems, which starts as an empty list. The
 * customer link is CustomerId plus a nullable Customer reference. Every amount is a stored field;
 * nothing here recomputes them or keeps BalanceAmount equal to TotalAmount minus PaidAmount.
 */
namespace MiriBex.Domain.Entities;

public class Invoice
{
    public int Id { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public int CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public DateTime InvoiceDate { get; set; }
    public DateTime DueDate { get; set; }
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
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public List<InvoiceItem> InvoiceItems { get; set; } = new();
}
