/*
 * One product-sales row keyed by description, with no product id; quantity and each amount are
 * stored separately.
 */
namespace MiriBex.Application.DTOs.Reports;

public class ProductSalesReportRow
{
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal GrossAmount { get; set; }
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal NetAmount { get; set; }
}
