/*
 * Walks the product service through creation, search, editing and deactivation. Codes are assigned
 * in creation order and search ignores case. An update keeps fields it was not asked to change.
 * Deactivated products drop out of the default list until they are reactivated.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Tests.Infrastructure;

public class ProductTests : DatabaseTest
{
    [Fact]
    public async Task Product_is_coded_found_edited_and_deactivated()
    {
        var products = Get<IProductService>();
        var tea = await products.CreateAsync(new ProductDto { Name = "Green Tea", Unit = "box", SellingPrice = 250m, TaxRate = 5m });
        var repair = await products.CreateAsync(new ProductDto { Name = "Repair visit", ItemType = ItemType.Service, SellingPrice = 800m });
        // Codes are numbered in creation order, the first two being PROD-0001 and PROD-0002,
        // whatever the item type.
        Assert.Equal(("PROD-0001", "PROD-0002"), (tea.Code, repair.Code));
        Assert.Equal(["Green Tea"], (await products.GetAllAsync(searchText: "GREEN")).Select(p => p.Name));

        tea.SellingPrice = 275m;
        tea.Description = "100 bags";
        await products.UpdateAsync(tea);
        var edited = (await products.GetByIdAsync(tea.Id))!;
        // Unit, tax rate and the code assigned at creation must come back unchanged after the
        // update.
        Assert.Equal((275m, "100 bags", "box", 5m, "PROD-0001"), (edited.SellingPrice, edited.Description, edited.Unit, edited.TaxRate, edited.Code));

        await products.DeactivateAsync(repair.Id);
        Assert.Equal([tea.Id], (await products.GetAllAsync()).Select(p => p.Id));
        // Both lists are expected in id order, with the inactive service still present when
        // includeInactive is set.
        Assert.Equal([tea.Id, repair.Id], (await products.GetAllAsync(includeInactive: true)).Select(p => p.Id));
        await products.ActivateAsync(repair.Id);
        Assert.Equal([tea.Id, repair.Id], (await products.GetAllAsync()).Select(p => p.Id));
    }
}
