/*
 * Holds one customer's aggregated report figures: invoice count, gross sales, discounts, tax, net
 * value, payments received and outstanding amount, plus an inactive flag.
 */
namespace MiriBex.Application.DTOs.Reports;

public class CustomerSalesReportRow
{
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public bool CustomerIsInactive { get; set; }
    public int InvoiceCount { get; set; }
    public decimal GrossSales { get; set; }
    public decimal Discounts { get; set; }
    public decimal Tax { get; set; }
    public decimal NetInvoiceValue { get; set; }
    public decimal PaymentsReceived { get; set; }
    public decimal Outstanding { get; set; }
}
