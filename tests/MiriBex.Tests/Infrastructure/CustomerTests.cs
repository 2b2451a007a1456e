/*
 * Walks customers through creation, search, editing, deactivation and reactivation, then reads one
 * customer's outstanding totals. Codes are handed out in creation order as CUST-0001 and
 * CUST-0002. Search ignores case, and an update keeps the code. Deactivated customers drop out of
 * the default list but stay in the list that includes inactive ones. Outstanding totals count
 * issued invoices but not drafts.
 */
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Tests.Infrastructure;

public class CustomerTests : DatabaseTest
{
    [Fact]
    public async Task Customer_is_coded_found_edited_deactivated_and_shows_its_outstanding()
    {
        await SaveCompanyAsync();
        var customers = Get<ICustomerService>();
        var alice = await customers.CreateAsync(new CustomerDto { Name = "Alice Stores", Phone = "111" });
        var bob = await customers.CreateAsync(new CustomerDto { Name = "Bob Mart" });
        Assert.Equal(("CUST-0001", "CUST-0002"), (alice.CustomerCode, bob.CustomerCode));
        // "aLIce" finds "Alice Stores", so search ignores case.
        Assert.Equal(["Alice Stores"], (await customers.GetAllAsync(searchText: "aLIce")).Select(c => c.Name));

        var today = DateTime.Today;
        var invoice = await CreateInvoiceAsync(alice.Id, today, today.AddDays(15), false, ("Rice", 10, 120m));
        // A 999 draft for the same customer, which must not count toward the outstanding totals.
        await CreateInvoiceAsync(alice.Id, today, today.AddDays(15), true, ("Draft", 1, 999m));
        await Get<IPaymentService>().AddAsync(invoice.Id, new PaymentDto { PaymentDate = today, Amount = 500m, PaymentMethod = PaymentMethod.Upi });

        alice.Name = "Alice Superstores";
        alice.City = "Goa";
        await customers.UpdateAsync(alice);
        var edited = (await customers.GetByIdAsync(alice.Id))!;
        // The rename and new city are stored while the code stays CUST-0001.
        Assert.Equal(("Alice Superstores", "Goa", "111", "CUST-0001"), (edited.Name, edited.City, edited.Phone, edited.CustomerCode));

        await customers.DeactivateAsync(bob.Id);
        Assert.Equal([alice.Id], (await customers.GetAllAsync()).Select(c => c.Id));
        Assert.Equal([alice.Id, bob.Id], (await customers.GetAllAsync(includeInactive: true)).Select(c => c.Id));
        await customers.ActivateAsync(bob.Id);
        // Reactivating puts Bob back in the default list, in the same order as before.
        Assert.Equal([alice.Id, bob.Id], (await customers.GetAllAsync()).Select(c => c.Id));

        var outstanding = await Get<ICustomerOutstandingService>().GetForCustomerAsync(alice.Id);
        // 10 × 120 = 1200 invoiced from the issued invoice alone, with the 999 draft left out;
        // 1200 − 500 paid = 700 outstanding.
        Assert.Equal((1200m, 500m, 700m), (outstanding.TotalInvoiced, outstanding.TotalPaid, outstanding.TotalOutstanding));
    }
}
