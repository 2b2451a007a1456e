/*
 * Holds one customer's invoiced, paid and outstanding totals; none is derived from the others.
 */
namespace MiriBex.Application.DTOs;

public class CustomerOutstandingDto
{
    public int CustomerId { get; set; }
    public decimal TotalInvoiced { get; set; }
    public decimal TotalPaid { get; set; }
    public decimal TotalOutstanding { get; set; }
}
