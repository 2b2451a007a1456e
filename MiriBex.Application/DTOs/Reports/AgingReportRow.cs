/*
 * One invoice row of an aging report. DaysOverdue and Bucket are both stored values, so nothing in
 * this type ties the bucket to the day count.
 */
namespace MiriBex.Application.DTOs.Reports;

public class AgingReportRow
{
    public int InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public DateTime InvoiceDate { get; set; }
    public DateTime DueDate { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal OutstandingAsOf { get; set; }
    public int DaysOverdue { get; set; }
    public AgingBucket Bucket { get; set; }
}
