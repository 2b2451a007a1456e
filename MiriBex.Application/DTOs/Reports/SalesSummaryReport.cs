/*
 * Totals for a sales summary over an optional date range; a null FromDate or ToDate leaves that
 * end open, and every figure is stored rather than computed.
 */
namespace MiriBex.Application.DTOs.Reports;

public class SalesSummaryReport
{
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public int InvoiceCount { get; set; }
    public decimal GrossSales { get; set; }
    public decimal Discounts { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal Tax { get; set; }
    public decimal NetInvoiceValue { get; set; }
    public decimal PaymentsReceived { get; set; }
    public decimal Outstanding { get; set; }
}
