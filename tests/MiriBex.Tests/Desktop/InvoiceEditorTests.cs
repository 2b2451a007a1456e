using MiriBex.Application.Calculation;
using MiriBex.Application.Interfaces;
using MiriBex.Desktop.ViewModels;
using MiriBex.Domain.Entities;
using MiriBex.Tests.Infrastructure;

namespace MiriBex.Tests.Desktop;

/// <summary>
/// The invoice editor's view model (linked from the WPF part) over the real services, opened as the invoices
/// section opens it. Its commands run as the buttons run them, without waiting, so the test waits for their
/// results; it runs off xunit's synchronisation context because the scripted windows block like modal ones.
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
            for (var i = 0; i < 200 && (editor.PaymentStatusDisplay != status || editor.IsBusy); i++)
            {
                await Task.Delay(50);
            }

            Assert.Empty(dialogs.Errors);
            Assert.Equal(status, editor.PaymentStatusDisplay);
        }

        await WaitFor(InvoicePaymentStatus.Unpaid);
        Assert.Equal((834.90m, 0m, 834.90m, 834.90m),
            (editor.GrandTotal, editor.PaidAmountDisplay, editor.OutstandingAmountDisplay, editor.BalanceAmount));

        editor.AddPaymentCommand.Execute(null);
        await WaitFor(InvoicePaymentStatus.Paid);
        Assert.Equal((834.90m, 0m, 0m), (editor.PaidAmountDisplay, editor.OutstandingAmountDisplay, editor.BalanceAmount));

        editor.ViewPaymentHistoryCommand.Execute(null);
        await WaitFor(InvoicePaymentStatus.Unpaid);
        Assert.Equal((0m, 834.90m, 834.90m), (editor.PaidAmountDisplay, editor.OutstandingAmountDisplay, editor.BalanceAmount));
    });
}
