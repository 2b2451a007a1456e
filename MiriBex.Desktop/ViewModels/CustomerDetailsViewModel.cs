/*
 * Wraps a customer and an optional outstanding-balance summary for a read-only details dialog,
 * building a display name and totals that default to zero.
 */
using MiriBex.Application.DTOs;

namespace MiriBex.Desktop.ViewModels;

public class CustomerDetailsViewModel
{
    private readonly CustomerOutstandingDto? _outstanding;

    public CustomerDetailsViewModel(
        CustomerDto customer,
        CustomerOutstandingDto? outstanding = null)
    {
        Customer = customer;
        _outstanding = outstanding;
    }

    public CustomerDto Customer { get; }

    /// <summary>
    /// Adds the company in parentheses only when it is not blank, giving "Name (Company)"; a blank
    /// or whitespace company gives the name alone.
    /// </summary>
    public string DisplayName =>
        string.IsNullOrWhiteSpace(Customer.CompanyName)
            ? Customer.Name
            : Customer.Name + " (" + Customer.CompanyName + ")";

    /// <summary>
    /// Without a summary each total reads 0, and FinancialSummaryNote then says the figures are
    /// unavailable.
    /// </summary>
    public decimal TotalInvoiced => _outstanding?.TotalInvoiced ?? 0m;

    public decimal TotalPaid => _outstanding?.TotalPaid ?? 0m;

    public decimal OutstandingBalance => _outstanding?.TotalOutstanding ?? 0m;

    /// <summary>
    /// Explanatory line for the financial summary box.
    /// </summary>
    public string FinancialSummaryNote =>
        _outstanding is null
            ? "Financial summary unavailable."
            : "Totals reflect Issued invoices only (Draft and Void are excluded).";
}
