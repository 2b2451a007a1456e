/*
 * Holds four money totals and four invoice counts by state, each set independently, so nothing
 * here keeps them consistent.
 */
namespace MiriBex.Application.DTOs;

public class DashboardSummaryDto
{
    public decimal TotalInvoiced { get; set; }
    public decimal TotalPaid { get; set; }
    public decimal TotalOutstanding { get; set; }
    public decimal OverdueAmount { get; set; }
    public int PaidInvoiceCount { get; set; }
    public int PartiallyPaidInvoiceCount { get; set; }
    public int UnpaidInvoiceCount { get; set; }
    public int OverdueInvoiceCount { get; set; }
}
