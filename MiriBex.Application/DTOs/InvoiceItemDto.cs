/*
 * Carries one invoice line with stored discount, tax and line-total figures. ProductId is
 * nullable, so a line need not refer to a catalogue product.
 */
namespace MiriBex.Application.DTOs;

public class InvoiceItemDto
{
    public int Id { get; set; }
    public int? ProductId { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public string Unit { get; set; } = string.Empty;
    public decimal UnitPrice { get; set; }
    public decimal DiscountPercent { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal LineTotal { get; set; }
}
