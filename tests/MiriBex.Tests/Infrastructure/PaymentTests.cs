/*
 * Exercises the payment service against a database prepared by DatabaseTest. One test records,
 * edits and deletes payments on an issued invoice. It reloads the invoice after each step to check
 * that paid amount, balance and status follow, and that payments on drafts or above the balance
 * are refused. The other saves three payments over two invoices and checks search by invoice
 * number, method and date range, including the order results come back in.
 */
using MiriBex.Application;
using MiriBex.Application.DTOs;
using MiriBex.Application.Interfaces;
using MiriBex.Domain.Entities;

namespace MiriBex.Tests.Infrastructure;

public class PaymentTests : DatabaseTest
{
    /// <summary>
    /// Builds an unsaved payment. The method defaults to cash, which the search test relies on when
    /// it filters by Cash.
    /// </summary>
    private static PaymentDto Payment(decimal amount, DateTime date, PaymentMethod method = PaymentMethod.Cash) =>
        new() { PaymentDate = date, Amount = amount, PaymentMethod = method };

    [Fact]
    public async Task Invoice_totals_follow_each_payment_add_edit_and_delete_and_wrong_payments_are_refused()
    {
        await SaveCompanyAsync();
        var customer = await AddCustomerAsync("Asha");
        var payments = Get<IPaymentService>();
        var today = DateTime.Today;
        var draft = await CreateInvoiceAsync(customer.Id, today, today.AddDays(7), true, ("Draft work", 1, 100m));
        var invoice = await CreateInvoiceAsync(customer.Id, today, today.AddDays(7), false, ("Work", 1, 1000m));

        // Reloads the invoice through the invoice service on every call, so the asserted totals
        // are the stored ones after the preceding payment call, not values held in the test.
        async Task AssertInvoice(decimal paid, decimal balance, InvoicePaymentStatus status)
        {
            var current = (await Get<IInvoiceService>().GetByIdAsync(invoice.Id))!;
            Assert.Equal((paid, balance, status), (current.PaidAmount, current.BalanceAmount, current.PaymentStatus));
        }

        var onDraft = await Assert.ThrowsAsync<ValidationException>(() => payments.AddAsync(draft.Id, Payment(50m, today)));
        Assert.Equal("Payments cannot be recorded for Draft invoices.", onDraft.Message);

        var first = await payments.AddAsync(invoice.Id, Payment(300m, today));
        await AssertInvoice(300m, 700m, InvoicePaymentStatus.PartiallyPaid);
        // After the 300 payment the balance is 700, so 700.01 is 0.01 over and must be refused,
        // while exactly 700 on the next payment is accepted and clears the invoice.
        var overpaid = await Assert.ThrowsAsync<ValidationException>(() => payments.AddAsync(invoice.Id, Payment(700.01m, today)));
        Assert.Equal("Payment amount cannot be greater than the outstanding amount.", overpaid.Message);
        var second = await payments.AddAsync(invoice.Id, Payment(700m, today, PaymentMethod.BankTransfer));
        await AssertInvoice(1000m, 0m, InvoicePaymentStatus.Paid);

        // Editing the first payment from 300 to 250 lowers paid to 950 and reopens a balance of
        // 50, so an update must recompute totals rather than only add to them.
        first.Amount = 250m;
        first.Reference = "CHQ 12";
        await payments.UpdateAsync(first);
        await AssertInvoice(950m, 50m, InvoicePaymentStatus.PartiallyPaid);

        // Deleting the 700 payment leaves only the edited 250 one, and the summary must list just
        // that payment with its new reference.
        await payments.DeleteAsync(second.Id);
        await AssertInvoice(250m, 750m, InvoicePaymentStatus.PartiallyPaid);
        var history = await payments.GetSummaryAsync(invoice.Id);
        Assert.Equal([(first.Id, 250m, "CHQ 12")], history.Payments.Select(p => (p.Id, p.Amount, p.Reference)));
    }

    [Fact]
    public async Task Payments_are_searched_by_invoice_number_method_and_date()
    {
        await SaveCompanyAsync();
        var customer = await AddCustomerAsync("Asha");
        var payments = Get<IPaymentService>();
        var today = DateTime.Today;
        var first = await CreateInvoiceAsync(customer.Id, today.AddDays(-20), today.AddDays(10), false, ("Work", 1, 1000m));
        var second = await CreateInvoiceAsync(customer.Id, today.AddDays(-20), today.AddDays(10), false, ("Work", 1, 1000m));
        var cashOld = await payments.AddAsync(first.Id, Payment(100m, today.AddDays(-10)));
        var upi = await payments.AddAsync(first.Id, Payment(200m, today.AddDays(-2), PaymentMethod.Upi));
        var cashToday = await payments.AddAsync(second.Id, Payment(300m, today));

        // Returns only payment ids, in the order the service gives them, so each assertion below
        // also fixes the sort order.
        async Task<int[]> Search(string? number = null, DateTime? from = null, DateTime? to = null, PaymentMethod? method = null) =>
            (await payments.SearchAsync(number, from, to, method)).Select(p => p.Id).ToArray();

        // A fragment of the number is enough to match, and the row carries the invoice number of
        // the second invoice.
        var bySecondNumber = await payments.SearchAsync("0002");
        Assert.Equal([(cashToday.Id, "INV-0002")], bySecondNumber.Select(p => (p.Id, p.InvoiceNumber)));
        // Today's cash payment comes ahead of the one from ten days ago, so results are expected
        // newest payment date first.
        Assert.Equal([cashToday.Id, cashOld.Id], await Search(method: PaymentMethod.Cash));
        // Both range ends are inclusive: the payments dated exactly ten and two days ago are
        // found, and today's is left out.
        Assert.Equal([upi.Id, cashOld.Id], await Search(from: today.AddDays(-10), to: today.AddDays(-2)));
        // Lower case "inv-0001" still matches, so number search ignores case, and adding Cash
        // drops the UPI payment on the same invoice.
        Assert.Equal([cashOld.Id], await Search("inv-0001", method: PaymentMethod.Cash));
    }
}
