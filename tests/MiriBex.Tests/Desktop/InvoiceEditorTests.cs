/*
 * Drives the invoice editor and payment history view models against the services of the test
 * database, and checks what they show after payments change or after a PDF cannot be written. Each
 * test first saves company settings and a customer through DatabaseTest helpers, then builds a
 * view model from services taken from Get. It executes a command and polls the visible state,
 * because the command's work finishes later. ScriptedDialogs stands in for the windows and
 * collects error messages, which the tests read to confirm either that nothing went wrong or that
 * the expected failure was shown.
 */
using MiriBex.Application.Calculation;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.ViewModels;
using MiriBex.Domain.Entities;
using MiriBex.Tests.Infrastructure;

namespace MiriBex.Tests.Desktop;

/// <summary>
/// The invoice editor's view model (linked from the WPF part) over the real services, opened as the invoices
/// section opens it. Its commands run as the buttons run them, without waiting, so the tests wait for their
/// results. A test whose scripted windows block like modal ones runs off xunit's synchronisation context; the
/// others run on it, so an exception that a command lets escape fails the test.
/// </summary>
public class InvoiceEditorTests : DatabaseTest
{
    [Fact]
    public Task Balance_follows_payments_added_in_the_editor_and_deleted_in_the_history_window() => Task.Run(async () =>
    {
        await SaveCompanyAsync();
        var customer = await AddCustomerAsync("Asha");
        var invoice = await CreateInvoiceAsync(customer.Id, DateTime.Today, DateTime.Today.AddDays(7), false, ("Work", 1, 834.90m));
        var dialogs = new ScriptedDialogs();
        var editor = new InvoiceEditViewModel(Get<IInvoiceService>(), Get<ICustomerService>(), Get<IProductService>(),
            Get<IInvoiceCalculationService>(), Get<IPaymentService>(), Get<IInvoiceDocumentService>(), Get<IInvoiceDocumentRenderer>(),
            dialogs, Get<ICompanySettingsService>(), Get<ILicenseService>(), Get<ILicenseFeatureAccess>(), invoice.Id);

        async Task WaitFor(InvoicePaymentStatus status)
        {
            // Polls up to 200 times at 50 ms each, about ten seconds, until the shown status
            // matches and the editor is no longer busy. The status can match before a reload
            // finishes, hence the busy check.
            for (var i = 0; i < 200 && (editor.PaymentStatusDisplay != status || editor.IsBusy); i++)
            {
                await Task.Delay(50);
            }

            Assert.Empty(dialogs.Errors);
            Assert.Equal(status, editor.PaymentStatusDisplay);
        }

        // This first wait lets the editor finish loading the invoice it was opened on by id.
        await WaitFor(InvoicePaymentStatus.Unpaid);
        Assert.Equal((834.90m, 0m, 834.90m, 834.90m),
            (editor.GrandTotal, editor.PaidAmountDisplay, editor.OutstandingAmountDisplay, editor.BalanceAmount));

        // The assertions after this command expect the added payment to cover the full 834.90.
        editor.AddPaymentCommand.Execute(null);
        await WaitFor(InvoicePaymentStatus.Paid);
        Assert.Equal((834.90m, 0m, 0m), (editor.PaidAmountDisplay, editor.OutstandingAmountDisplay, editor.BalanceAmount));

        editor.ViewPaymentHistoryCommand.Execute(null);
        await WaitFor(InvoicePaymentStatus.Unpaid);
        Assert.Equal((0m, 834.90m, 834.90m), (editor.PaidAmountDisplay, editor.OutstandingAmountDisplay, editor.BalanceAmount));
    });

    [Fact]
    public async Task Save_and_pdf_that_cannot_write_the_pdf_keeps_the_saved_invoice_and_shows_why()
    {
        await SaveCompanyAsync();
        var customer = await AddCustomerAsync("Asha");
        // A folder sits at the path where the new invoice's PDF would go, so writing that file
        // fails, because a file cannot be created over a directory. The first invoice is numbered
        // INV-0001.
        Directory.CreateDirectory(Path.Combine(DataFolder, "Invoices", "INV-0001.pdf"));
        var dialogs = new ScriptedDialogs();
        // A null id opens the editor on a new invoice.
        var editor = new InvoiceEditViewModel(Get<IInvoiceService>(), Get<ICustomerService>(), Get<IProductService>(),
            Get<IInvoiceCalculationService>(), Get<IPaymentService>(), Get<IInvoiceDocumentService>(), Get<IInvoiceDocumentRenderer>(),
            dialogs, Get<ICompanySettingsService>(), Get<ILicenseService>(), Get<ILicenseFeatureAccess>(), null);
        editor.SelectedCustomer = editor.Customers.Single(c => c.Id == customer.Id);
        editor.Lines[0].Description = "Work";
        editor.Lines[0].UnitPrice = 100m;

        editor.SaveAndGeneratePdfCommand.Execute(null);
        for (var i = 0; i < 200 && (editor.IsBusy || editor.ErrorMessage.Length == 0); i++)
        {
            await Task.Delay(50);
        }

        Assert.StartsWith("Could not generate the invoice PDF: ", editor.ErrorMessage);
        // The invoice stays saved and issued, with its number, even though the PDF step failed.
        Assert.Equal(("INV-0001", InvoiceStatus.Issued), (editor.InvoiceNumberDisplay, (await Get<IInvoiceService>().GetAllAsync()).Single().Status));
    }

    [Fact]
    public async Task Deleting_a_payment_that_is_already_gone_shows_why_in_the_history_window()
    {
        await SaveCompanyAsync();
        var customer = await AddCustomerAsync("Asha");
        var invoice = await CreateInvoiceAsync(customer.Id, DateTime.Today, DateTime.Today, false, ("Work", 1, 100m));
        var payment = await Get<IPaymentService>().AddAsync(invoice.Id, new() { PaymentDate = DateTime.Today, Amount = 40m });
        var dialogs = new ScriptedDialogs();
        // The history window is given a summary read while the payment still exists. The payment
        // is then deleted through the service, so the window's list still offers a payment the
        // service no longer has.
        var history = new PaymentHistoryViewModel(Get<IPaymentService>(), dialogs, Get<ILicenseService>(), Get<ILicenseFeatureAccess>(),
            await Get<IPaymentService>().GetSummaryAsync(invoice.Id));
        await Get<IPaymentService>().DeleteAsync(payment.Id);

        history.SelectedPayment = history.Payments.Single();
        history.DeletePaymentCommand.Execute(null);
        for (var i = 0; i < 200 && dialogs.Errors.Count == 0; i++)
        {
            await Task.Delay(50);
        }

        Assert.Equal([$"Could not delete the payment: Payment #{payment.Id} was not found."], dialogs.Errors);
    }
}
