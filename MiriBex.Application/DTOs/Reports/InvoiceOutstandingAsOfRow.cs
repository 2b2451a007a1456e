/*
 * One invoice's position at a cut-off date: its total and the amount paid by then.
 */
namespace MiriBex.Application.DTOs.Reports;

public class InvoiceOutstandingAsOfRow
{
    public int InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public int CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public bool CustomerIsInactive { get; set; }
    public DateTime InvoiceDate { get; set; }
    public DateTime DueDate { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAsOf { get; set; }
    /// <summary>
    /// Computed on every read, with no clamp: a total of 500 with 120 paid gives 380, and an
    /// overpayment gives a negative value.
    /// </summary>
    public decimal OutstandingAsOf => TotalAmount - PaidAsOf;
}
