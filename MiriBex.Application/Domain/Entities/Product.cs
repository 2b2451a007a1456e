/*
 * A catalogue item with code, name, type, unit, selling price and tax rate, plus timestamps and an
 * IsActive flag that starts true; strings default to empty.
 */
namespace MiriBex.Domain.Entities;

public class Product
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public ItemType ItemType { get; set; }
    public string Unit { get; set; } = string.Empty;
    public decimal SellingPrice { get; set; }
    public decimal TaxRate { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsActive { get; set; } = true;
}
