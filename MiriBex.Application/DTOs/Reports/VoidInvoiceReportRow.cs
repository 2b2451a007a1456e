/*
 * One void invoice in a report, with its total, paid amount and last-modified time, but no status,
 * balance or lines.
 */
namespace MiriBex.Application.DTOs.Reports;

public class VoidInvoiceReportRow
{
    public int InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public DateTime InvoiceDate { get; set; }
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public decimal OriginalInvoiceTotal { get; set; }
    public decimal OriginalPaidAmount { get; set; }
    public DateTime LastModifiedAt { get; set; }
}
