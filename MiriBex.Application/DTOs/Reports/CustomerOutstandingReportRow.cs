/*
 * One customer's totals in an outstanding report, with a flag for an inactive customer;
 * Outstanding is stored, not derived.
 */
namespace MiriBex.Application.DTOs.Reports;

public class CustomerOutstandingReportRow
{
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public bool CustomerIsInactive { get; set; }
    public decimal TotalInvoiced { get; set; }
    public decimal TotalPaid { get; set; }
    public decimal Outstanding { get; set; }
}
