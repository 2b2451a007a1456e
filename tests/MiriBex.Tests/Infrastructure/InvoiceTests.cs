/*
 * Follows one invoice from draft through editing and issue to voiding, with numbering taken from
 * the company profile. Drafts take a number and advance the counter. Editing replaces the lines
 * and recomputes discount, tax and totals. Issuing keeps the number. Issued invoices refuse
 * further edits, and voiding keeps the number, total and lines.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Tests.Infrastructure;

public class InvoiceTests : DatabaseTest
{
    [Fact]
    public async Task Draft_is_numbered_edited_and_issued_then_issued_invoices_refuse_edits_and_can_be_voided()
    {
        // Prefix "ACME/" with the counter starting at 41.
        await SaveCompanyAsync("ACME/", 41);
        var customer = await AddCustomerAsync("Asha");
        var invoices = Get<IInvoiceService>();
        var settings = Get<ICompanySettingsService>();
        var today = DateTime.Today;

        var draft = await CreateInvoiceAsync(customer.Id, today, today.AddDays(30), true, ("Old A", 1, 100m), ("Old B", 2, 50m));
        // The number is padded to four digits (41 → ACME/0041), and even a draft takes its number,
        // moving the counter to 42.
        Assert.Equal(("ACME/0041", InvoiceStatus.Draft), (draft.InvoiceNumber, draft.Status));
        Assert.Equal(42, (await settings.GetAsync())!.NextInvoiceNumber);

        // The edit screen sends back the lines it shows: a kept line (with its id) changed, one removed, one added.
        var oldItemIds = draft.Items.Select(i => i.Id).ToList();
        var kept = draft.Items[0];
        kept.Description = "Consulting";
        kept.Quantity = 3;
        kept.UnitPrice = 200m;
        kept.DiscountPercent = 10m;
        kept.TaxRate = 18m;
        draft.Items = [kept, new InvoiceItemDto { Description = "Travel", Quantity = 1, UnitPrice = 40m }];
        var edited = await invoices.UpdateAsync(draft, asDraft: true);
        // No old item id survives, so an update replaces the lines rather than editing them in
        // place.
        Assert.DoesNotContain(edited.Items, i => oldItemIds.Contains(i.Id));
        // Consulting: 3 × 200 = 600, less 10% = 60, leaves 540; tax at 18% is 97.20, so the line
        // is 637.20. Travel stays 40 with no discount or tax.
        Assert.Equal([("Consulting", 60m, 97.20m, 637.20m), ("Travel", 0m, 0m, 40m)],
            edited.Items.Select(i => (i.Description, i.DiscountAmount, i.TaxAmount, i.LineTotal)));
        // Subtotal 600 + 40 = 640 before discount; total 640 − 60 + 97.20 = 677.20, all of it
        // still unpaid.
        Assert.Equal((640m, 60m, 97.20m, 677.20m, 677.20m), (edited.Subtotal, edited.DiscountAmount, edited.TaxAmount, edited.TotalAmount, edited.BalanceAmount));

        var issued = await invoices.UpdateAsync(edited, asDraft: false);
        // Issuing the draft keeps ACME/0041, so the next invoice takes 0042 and the counter moves
        // to 43.
        Assert.Equal(("ACME/0041", InvoiceStatus.Issued, 2), (issued.InvoiceNumber, issued.Status, issued.Items.Count));
        var second = await CreateInvoiceAsync(customer.Id, today, today, false, ("Support", 1, 80m));
        Assert.Equal("ACME/0042", second.InvoiceNumber);
        Assert.Equal(43, (await settings.GetAsync())!.NextInvoiceNumber);

        issued.Notes = "changed";
        var refused = await Assert.ThrowsAsync<ValidationException>(() => invoices.UpdateAsync(issued, asDraft: false));
        Assert.Equal("Only draft invoices can be edited. Void it and create a new invoice instead.", refused.Message);

        await invoices.VoidAsync(issued.Id);
        var voided = (await invoices.GetByIdAsync(issued.Id))!;
        // The refused edit left Notes empty, and voiding keeps the number, total and both lines.
        Assert.Equal((InvoiceStatus.Void, "ACME/0041", 677.20m, 2, string.Empty), (voided.Status, voided.InvoiceNumber, voided.TotalAmount, voided.Items.Count, voided.Notes));
    }
}
